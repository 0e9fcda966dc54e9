/*
 * Carries the reply to a reservation request: a result code, a list of ResaInfos, optional
 * individual info and the server's date and time, in a versioned binary format. The stream holds
 * the version, the code, the reservation count and records, a 0/1 flag followed by the individual
 * when present, and from version 2 the server time as ticks.
 */
using System;
using System.Collections;
using System.IO;
using QUAMERA;

namespace MIVENIX
{
    public class IndividuResaInfos : SerializableQUAMERA
    {
        public IndivInfoBase individuInfos;
        public codeAcces codeRetour;
        public ArrayList resas = new ArrayList();

        /// <summary>
        /// Starts at the class version 2; setVersionSerialisation(1) makes Serialize leave out the
        /// server time.
        /// </summary>
        int _versionSerialisation = _versionClass;

        DateTime _dateheureServeur;

        public DateTime dateheureServeur
        {
            get { return _dateheureServeur; }
            set { _dateheureServeur = value; }
        }
        static int _versionClass = 2;

        /// <summary>
        /// Gives lecteurID to every reservation whose lecteur is still 0 and leaves the others
        /// untouched.
        /// </summary>
        public void setLecteurIfNotSetted(int lecteurID)
        {
            foreach (ResaInfos r in resas)
            {
                if (r.lecteur == 0)
                {
                    r.lecteur = lecteurID;
                }
            }
        }

        public void Deserialize(Stream stream)
        {
            // The reader is not disposed, so the caller's stream stays open.
            BinaryReader reader = new BinaryReader(stream);
            this._versionSerialisation = reader.ReadInt32();
            codeRetour = (codeAcces)reader.ReadInt32();

            int nbResa = reader.ReadInt32();
            for (int i = 0; i < nbResa; i++)
            {
                ResaInfos r = new ResaInfos();
                r.Deserialize(reader);
                resas.Add(r);
            }

            if (reader.ReadInt32() == 1)
            {
                individuInfos = new IndivInfoBase();
                individuInfos.Deserialize(reader);
            }

            // Checks the version read from the stream, so version-1 payloads without a timestamp
            // still load.
            if (_versionSerialisation > 1)
            {
                _dateheureServeur = new DateTime(reader.ReadInt64());
            }
        }


        public void Serialize(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);

            writer.Write(this.getVersionSerialisation());
            writer.Write((int)codeRetour);
            writer.Write(this.resas.Count);
            // Every element of resas must be a ResaInfos; any other element throws
            // InvalidCastException.
            foreach (System.Object r in resas)
            {
                ((ResaInfos)r).Serialize(writer);
            }

            if (individuInfos == null)
            {
                writer.Write((int)0);
            }
            else
            {
                writer.Write((int)1);
                individuInfos.Serialize(writer);
            }


            if (_versionSerialisation > 1)
            {
                // A null server time is replaced by DateTime.Now and stored in the field, so
                // serializing also changes the object.
                if (QUAMERADateTime.isNull(_dateheureServeur))
                {
                    _dateheureServeur = DateTime.Now;
                }
                writer.Write(_dateheureServeur.Ticks);
            }

            writer.Flush();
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
