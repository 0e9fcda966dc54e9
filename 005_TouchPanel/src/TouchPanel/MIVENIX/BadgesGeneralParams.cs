/*
 * Holds an array of integers in sites and moves it to and from a binary stream. Serialize writes a
 * version number, a count, then each value, and Deserialize reads them back in the same order. A
 * null sites array is written as a count of zero and comes back as an empty array.
 */
using System.IO;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// regroupe les infos de tous les sites du marché
    /// </summary>
    public class BadgesGeneralParams : SerializableQUAMERA
    {
        #region sauvegarde

        /// <summary>
        /// This is the version read from the stream by Deserialize. Serialize writes the static
        /// _versionClass instead of this field.
        /// </summary>
        private int _versionSerialisation = 1;
        private static int _versionClass = 1;

        public int getVersionSerialisation()
        {
            return _versionSerialisation;
        }

        public void setVersionSerialisation(int value)
        {
            _versionSerialisation = value;
        }

        public void Deserialize(Stream stream)
        {
            BinaryReader r = new BinaryReader(stream);
            // The count and the values are read only when the stored version is above zero;
            // otherwise sites keeps its previous value.
            _versionSerialisation = r.ReadInt32();
            if (_versionSerialisation > 0)
            {
                int iCount = r.ReadInt32();
                sites = new int[iCount];
                for (int i = 0; i < iCount; i++)
                {
                    sites[i] = r.ReadInt32();
                }
            }
           
        }

        public void Serialize(Stream stream)
        {
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(_versionClass);
            if (sites != null)
            {
                // The length prefix lets Deserialize size the array before reading it. For example
                // {4, 9} goes out as 1, 2, 4, 9.
                w.Write( sites.Length );
                for (int i = 0; i < sites.Length; i++)
                {
                    w.Write(sites[i]);
                }
            }
            else
            {
                w.Write(0);
            }
            w.Flush();
        }

        public void saveToFile()
        {
           
        }

        public void loadfromFile()
        {
        }

        #endregion

        //---------------------------------------------------------------------------------------------
        // données
        //-----------------------------------------------------------------
        public BadgesGeneralParams()
        {
        }

        public int[] sites ;

    }
}
