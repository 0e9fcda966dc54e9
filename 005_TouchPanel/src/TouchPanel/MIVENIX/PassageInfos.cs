/*
 * Records one daily passage (badge, user, service, reader, time, count and flags) and writes or
 * reads it as a fixed sequence of binary fields preceded by a version number. Version 2 adds
 * isSecours at the end. A version-1 stream stops before that field and leaves isSecours at its
 * default.
 */
using System;
using System.IO;

namespace MIVENIX
{
    /// <summary>
    /// enregistrement d'un passage journalier
    /// </summary>
    public class PassageInfos : QUAMERA.SerializableQUAMERA
    {

        // versions de sauvegardeS
        private int _versionSerialisation = _versionClass ;
        /// <summary>
        /// Current format version, given to every new instance; Deserialize replaces it with the
        /// version it reads.
        /// </summary>
        private static int _versionClass = 2;

        public PassageInfos()
        { }

        // données 
        public int userID;
        public string badge = "";
        public string ident = "";
        public int prestation;
        public Service service;
        public DateTime jourHeure = DateTime.Now;
        public int count;
        public bool isManuel;
        public int readerID;
        public bool isForced;
        public bool isSecours;

        public void Deserialize(System.IO.Stream stream)
        {
            System.IO.BinaryReader r = new System.IO.BinaryReader(stream);
            // Fields must be read in exactly the order Serialize writes them; the only branch is
            // isSecours, for versions above 1.
            this._versionSerialisation = r.ReadInt32();
            badge = r.ReadString();
            count = r.ReadInt32();
            isForced = r.ReadBoolean();
            isManuel = r.ReadBoolean();
            jourHeure = new System.DateTime(r.ReadInt64());
            prestation = r.ReadInt32();
            readerID = r.ReadInt32();
            service = (MIVENIX.Service)r.ReadInt32();
            userID = r.ReadInt32();
            if (this._versionSerialisation > 1)
            {
                isSecours = r.ReadBoolean();
            }
        }

        public void Serialize(System.IO.Stream stream)
        {
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(stream);
            // The instance's version both heads the record and decides whether isSecours is
            // written, so setVersionSerialisation(1) produces a stream without it.
            w.Write(this.getVersionSerialisation());
            w.Write(this.badge);
            w.Write(this.count);
            w.Write(this.isForced);
            w.Write(this.isManuel);
            w.Write(this.jourHeure.Ticks);
            w.Write(this.prestation);
            w.Write(this.readerID);
            w.Write((int)this.service);
            w.Write(this.userID);
            if (this._versionSerialisation > 1)
            {
                w.Write(this.isSecours);
            }
            w.Flush();
        }

        public int getVersionSerialisation()
        {
            return _versionSerialisation;
        }

        public void setVersionSerialisation(int value)
        {
            _versionSerialisation = value;
        }
    }
}
