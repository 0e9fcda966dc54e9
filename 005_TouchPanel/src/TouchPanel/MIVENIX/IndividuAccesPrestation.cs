using System;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// ce qui est accessible pour une prestation pour cet individu
    /// </summary>
    public class IndividuAccesPrestation : SerializableQUAMERA
    {/// <summary>
     /// ID de la prestation pour laquelle cet acces est donné
     /// </summary>
        private int _prestationID;

        /// <summary>
        /// vrai si paye un forfait à l'avance sinon, paye au passage
        /// </summary>
        private bool _isForfait;
        /// <summary>
        /// vrai si postpaiement; faux si prépaiement
        /// </summary>
        private bool _postpaiement;
        /// <summary>
        /// crédit repas si forfait
        /// </summary>
        private int _creditRepas;
        /// <summary>
        /// fin de droit si forfait
        /// </summary>
        private int _finDroit;

        /// <summary>
        /// nombre de passages max autorisé par semaine
        /// </summary>
        private int _NPassagesAutorisedSemaines;
        /// <summary>
        /// nombre de passages effectués dans cette semaine
        /// </summary>
        private int _NPassagesDoneSemaines;
        /// <summary>
        /// jour d'accès à la prestation, sachant que 0 = dimanche
        /// </summary>
        private bool[] _jourAcces;
        /// <summary>
        /// ce compte est suspendu 
        /// </summary>
        private bool _suspended;
        #region SerializableQUAMERA Membres

        /// <summary>
        /// Every member of this interface throws on each call, so an instance cannot be written,
        /// read or asked its version.
        /// </summary>
        public void Deserialize(System.IO.Stream stream)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Serialize(System.IO.Stream stream)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int getVersionSerialisation()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void setVersionSerialisation(int value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
