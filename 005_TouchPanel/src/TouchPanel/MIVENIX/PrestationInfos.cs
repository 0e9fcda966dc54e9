using System;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// infos relatives à une prestation, tous individus confondus
    /// </summary>
    public class PrestationInfos : SerializableQUAMERA
    {/// <summary>
     /// ID de la prestation
     /// </summary>
        private int _id;
        /// <summary>
        /// service rattaché de cette prestation
        /// </summary>
        private Service _service;

        /// <summary>
        /// les accès hebdo, à convertir en tableau de jour
        /// </summary>
        private AccesHebdo _accesHebdo;

        #region SerializableQUAMERA Membres

        public void Deserialize(System.IO.Stream stream)
        {
            // The whole record is one complement string of keys, and absent keys leave their field
            // unchanged. int.Parse throws on a non-numeric id or service, and an unknown service
            // number is cast as is.
            System.IO.BinaryReader r = new System.IO.BinaryReader(stream);
            string comp = r.ReadString();
            Complement comp2 = new Complement(comp);
            if (comp2.keyExists("id")) _id = int.Parse(comp2.getValue("id"));
            if (comp2.keyExists("service")) _service = (Service)int.Parse(comp2.getValue("service"));
            if (comp2.keyExists("accesHebdo")) _accesHebdo = new AccesHebdo(comp2.getValue("accesHebdo"));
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
