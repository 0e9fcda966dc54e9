/*
 * Reports the outcome of deleting a meal reservation: result code, access code, meal date, name
 * and service balance. Serialize writes the fields as key/value text in one length-prefixed string
 * and Deserialize reads them back, with a 2000 ms read timeout when the stream supports it.
 * nomprenom is not written, so a deserialized instance keeps its empty name. ToString builds a
 * user message from the result, adding the balance when displaySolde is set.
 */
using System;
using System.IO;
using QUAMERA;
namespace MIVENIX
{
	public class ResaDeletedInfos : SerializableQUAMERA
	{
		public enum Result
		{
			notDefined,
			OK,
			resa_closed,
			resa_not_found,
			other_erreur
		}

		public ResaDeletedInfos.Result result = ResaDeletedInfos.Result.notDefined;
		public codeAcces codeRetour;
		public DateTime date_repas_resa = QUAMERADateTime.dateZero();
		public string nomprenom = "";
		public decimal soldeService = 0m;
		public bool displaySolde = false;
		/// <summary>
		/// Indexed by the numeric value of Result, so its five entries line up with the five enum
		/// members; a new member needs a new text here at the same position.
		/// </summary>
		private static string[] _code = new string[]
		{
			"",
			"réservation supprimée",
			"réservation fermée",
			"réservation non trouvée",
			"Erreur non définie"
		};
		private int _versionSerialisation = 1;
		private static int _versionClass = 1;

		public int getVersionSerialisation()
		{
			return this._versionSerialisation;
		}

		public void setVersionSerialisation(int value)
		{
			this._versionSerialisation = value;
		}

		public string resultToString()
		{
			return ResaDeletedInfos._code[(int)result];
		}

		public override string ToString()
		{
			if (this.result == ResaDeletedInfos.Result.OK)
			{
				// For OK with name "X", the message reads "La réservation  de X du '<date>' a été
				// supprimée", followed by a balance line when displaySolde is true.
				return "La réservation " + QUAMERAFunctions.IfThen(this.nomprenom != "", " de " + this.nomprenom, "") + " du '" + QUAMERADateTime.getFrenchJourMonthShort(this.date_repas_resa) + "' a été supprimée" + QUAMERAFunctions.IfThen(this.displaySolde, QUAMERAFunctions.newLine() + "Solde : " + QUAMERAConvert.currencyToString(this.soldeService) + " €", "");
			}
			// Any other result gives the failure text plus the line from resultToString.
			return "Réservation " + QUAMERAFunctions.IfThen(this.nomprenom != "", " de " + this.nomprenom, "") + "non supprimée " + QUAMERAFunctions.newLine() + this.resultToString() + QUAMERAFunctions.IfThen(this.displaySolde, QUAMERAFunctions.newLine() + "Solde : " + QUAMERAConvert.currencyToString(this.soldeService) + " €", "");
		}

		/// <summary>
		/// Recréé les champs de ResaDeletedInfos à partir du stream en entrée
		/// </summary>
		/// <param name="stream"></param>
		public void Deserialize(Stream stream)
		{
            try
            {
                if (stream.CanTimeout == true)
                    stream.ReadTimeout = 2000;
                QUAMERA.Complement complement = new QUAMERA.Complement(new BinaryReader(stream).ReadString());
                if (complement.keyExists("result"))
                {
                    this.result = (ResaDeletedInfos.Result)int.Parse(complement.getValue("result"));
                }
                if (complement.keyExists("codeRetour"))
                {
                    this.codeRetour = (codeAcces)int.Parse(complement.getValue("codeRetour"));
                }
                if (complement.keyExists("date_repas_resa"))
                {
                    // The date is sent as a Ticks count, so it comes back with its time part
                    // unchanged.
                    this.date_repas_resa = new DateTime(long.Parse(complement.getValue("date_repas_resa")));
                }
                if (complement.keyExists("soldeService"))
                {
                    this.soldeService = QUAMERAConvert.stringToDecimal(complement.getValue("soldeService"));
                }
                if (complement.keyExists("displaySolde"))
                {
                    // Only "1" means true; any other value gives false.
                    this.displaySolde = (complement.getValue("displaySolde") == "1");
                }
            }
            catch { throw new Exception("TimeOut ResaDeletedInfos.Deserialize"); }
        }

		/// <summary>
		/// Convertit ResaDeletedInfos en une série d'octets contenant toutes les informations
		/// de cette dernière et les écrit dans le stream.
		/// </summary>
		/// <param name="stream"></param>
		public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			QUAMERA.Complement complement = new QUAMERA.Complement();
			complement.setValue("result", ((int)this.result).ToString());
			complement.setValue("codeRetour", ((int)this.codeRetour).ToString());
			// Serialize and Deserialize must use the same key names, since missing keys are
			// silently skipped on read.
			complement.setValue("date_repas_resa", this.date_repas_resa.Ticks.ToString());
			complement.setValue("soldeService", QUAMERAConvert.currencyToString(this.soldeService) );
			complement.setValue("displaySolde", this.displaySolde);
			writer.Write(complement.ToString());
			writer.Flush();
		}
	}
}
