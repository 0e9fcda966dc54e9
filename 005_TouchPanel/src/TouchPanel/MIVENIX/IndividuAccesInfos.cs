using System;
using System.Collections;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// informations relatives aux droits du badge individu
    /// </summary>
    public class IndividuAccesInfos : SerializableQUAMERA
    {/// <summary>
     /// l'individu de cet accès
     /// </summary>
        private int _individuID;

        /// <summary>
        /// tableau des codes prestation accessibles
        /// </summary>
        private ArrayList _accesPrestations;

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
