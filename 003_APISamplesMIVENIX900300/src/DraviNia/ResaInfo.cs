/*
 * Holds one reservation, with readable descriptions and a fixed-order binary format. ToString
 * describes the request state for display, and ToStringDetail adds the prestation and individual
 * ids. Serialize and Deserialize write and read the same fields in the same order, and
 * IndividuResaInfos embeds records through the BinaryReader and BinaryWriter overloads.
 */
using System;
using System.IO;
using QUAMERA;

namespace MIVENIX
{
    public class ResaInfos:SerializableQUAMERA
    {
        public int id_web;
        public Int64 id_mivenix;
        public int individu;
        public DateTime jourReserved;
        public DateTime jourOfResa;
        public int repas;
        public int lecteur;
        public bool enregistrer;
        public bool doDelete;
        public decimal montant;
        public int prestation;
        /// <summary>
        /// Starts as NotDefined, which ToString shows as a recorded request until a result code is
        /// set.
        /// </summary>
        public codeAcces codeRetour = codeAcces.NotDefined;
        int _versionSerialisation = _versionClass;
        static int _versionClass = 1;

        public string ToStringDetail()
        {
           
            // Only enregistrer chooses between the two forms, and codeRetour appears only when the
            // booking is not recorded; day and month names follow the current culture.
            if (enregistrer)
            {
                return "Repas réservé pour le " + jourReserved.ToString("dddd dd MMMM") +
               " - Prestation : " + prestation.ToString() + " - IndividuID : " + individu.ToString();
            }
            else
            {
                return "Non réservé : " + codeRetour.ToString() + " (" + jourReserved.ToString("dddd dd MMMM") +
                    " - Prestation : " + prestation.ToString() + " - IndividuID : " + individu.ToString() + ")";

            }
           
        }

        public override string ToString()
        {
            // The checks run in order: a deletion request comes first, then a recorded and
            // authorised booking, then an undecided one; any other code is shown as not reserved.
            if (doDelete)
            {
                return "Demande de suppression de la réservation : " + jourReserved.ToString("dddd dd MMMM");
            }
            else if (enregistrer && codeRetour == codeAcces.Passage_Autorise)
            {
                return "Repas réservé pour le " + jourReserved.ToString("dddd dd MMMM");
            }
            else if (codeRetour == codeAcces.NotDefined)
            {
                return "Demande enregistrée pour le : " + jourReserved.ToString("dddd dd MMMM");
            }
            else
            {
                return "Non réservé : " + codeRetour.ToString() + " (" + jourReserved.ToString("dddd dd MMMM") + ")";
            }
        }

        #region Serialisation

        public void Deserialize(BinaryReader reader)
        {
            // The version is read but does not change what is read next.
            _versionSerialisation = reader.ReadInt32();
            // Field order must match Serialize exactly; individu and montant are not in the stream
            // and keep their defaults after reading.
            id_mivenix = reader.ReadInt64();
            id_web = reader.ReadInt32();
            codeRetour = (codeAcces)reader.ReadInt32();
            enregistrer = reader.ReadBoolean();
            doDelete = reader.ReadBoolean();
            // Dates travel as ticks, so their DateTimeKind is not kept.
            jourOfResa = new DateTime(reader.ReadInt64());
            jourReserved = new DateTime(reader.ReadInt64());
            lecteur = reader.ReadInt32();
            prestation = reader.ReadInt32();
            repas = reader.ReadInt32();

        }

        public void Deserialize(Stream stream)
        {
            // The reader is not disposed, so the stream stays open for the caller.
            BinaryReader reader = new BinaryReader(stream);
            Deserialize(reader);
        }

        /// <summary>
        /// Does not flush; callers of this overload flush their own writer, as IndividuResaInfos
        /// does.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.getVersionSerialisation());
            writer.Write(this.id_mivenix);
            writer.Write(this.id_web);
            writer.Write((int)codeRetour);
            writer.Write(this.enregistrer);
            writer.Write(this.doDelete);
            writer.Write(this.jourOfResa.Ticks);
            writer.Write(this.jourReserved.Ticks);
            writer.Write(this.lecteur);
            writer.Write(this.prestation);
            writer.Write(this.repas);

        }
        public void Serialize(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            Serialize(writer);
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

        #endregion
    }
}
