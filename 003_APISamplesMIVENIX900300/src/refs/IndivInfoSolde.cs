/*
 * Extends the individual record with per-service balances, a return code and NPreEncaissement,
 * appended after the base binary layout. The balance getters search soldeServices for the
 * restoration service, with sub-service 1 as forfait and 2 as ticket. ToStringDetail shows
 * whichever one matches isForfait.
 */
namespace MIVENIX
{
	public class IndivInfoSolde:IndivInfoBase
	{
		private SoldeService[] _soldeServices;
		public codeAcces	codeRetour;
		public int			NPreEncaissement;

		// service propres à l'individu
		// substitue anciens soldes nbticket, nbforfait, et creditrepas
		public decimal soldeResto
		{
			// Sums every restoration entry whose sub-service matches the forfait flag (1 when
			// isForfait, else 2); soldeForfait and soldeTicket return only the first match.
			get
			{
				decimal s = 0; 
				if (this._soldeServices != null)
					foreach (SoldeService ss in this._soldeServices)
					{
						if (ss.service == MIVENIX.Service.C_Restauration)
						{
							if (this._isForfait && ss.sous_service == 1)
								s += ss.solde;
							else if (!this._isForfait && ss.sous_service == 2)
								s += ss.solde;
						}
					}
				return s;
			}
		}
		public bool haveSoldeInfos {get{return (this._soldeServices != null && this._soldeServices.Length != 0);}}
		public decimal soldeForfait
		{
			get
			{
				if (this._soldeServices != null)
					foreach (SoldeService ss in this._soldeServices)
					{
						if (ss.service == MIVENIX.Service.C_Restauration && ss.sous_service == 1)
							return ss.solde;
					}
				return 0;
			}
		}
		public decimal soldeTicket
		{
			get
			{
				if (this._soldeServices != null)
					foreach (SoldeService ss in this._soldeServices)
					{
						if (ss.service == MIVENIX.Service.C_Restauration && ss.sous_service == 2)
							return ss.solde;
					}
				return 0;
			}
		}
 
		public int creditRepas
		{
			// -1 means there is no restoration sub-service 2 entry, and ToStringDetail then leaves
			// the credit out.
			get
			{
				if (this._soldeServices != null)
					foreach (SoldeService ss in this._soldeServices)
					{
						if (ss.service == MIVENIX.Service.C_Restauration && ss.sous_service == 2)
							return ss.creditPassage;
					}
				return -1;
			}
		}

		public SoldeService soldeService (Service service, int sous_service)
		{
			if (this._soldeServices != null)
				foreach (SoldeService ss in this._soldeServices)
				{
					if (ss.service == service && ss.sous_service == sous_service)
						return ss;
				}
			return null;
		}
		public SoldeService[] soldeServices {get{return this._soldeServices;} set{this._soldeServices = value;}}

		/// <summary>
		/// Hides rather than overrides the base method, so it runs only through an IndivInfoSolde
		/// reference. It writes the base fields, the entry count (0 for null), each entry, then
		/// codeRetour and NPreEncaissement.
		/// </summary>
		public new void Serialize(System.IO.Stream stream)
		{
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			Serialize(writer);
			int nb = 0;
			if (soldeServices != null)
				nb = soldeServices.Length;
			writer.Write(nb);
			if (soldeServices != null)
				foreach (SoldeService ss in soldeServices)
					ss.Serialize(writer);
			
			writer.Write((int) this.codeRetour);
			writer.Write(this.NPreEncaissement);
			writer.Flush();
		}
		/// <summary>
		/// A negative count is rejected; a count of 0 leaves an empty array, not null.
		/// </summary>
		public new void Deserialize(System.IO.Stream stream)
		{
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
			Deserialize(reader);
			int nb = reader.ReadInt32();
			if (nb < 0)
				throw new System.IO.InvalidDataException();
			System.Collections.Generic.List<MIVENIX.SoldeService> soldes = new System.Collections.Generic.List<MIVENIX.SoldeService>();
			for (int i = 0; i < nb;i++)
			{
				SoldeService ss = new SoldeService();
				ss.Deserialize(reader);
				soldes.Add(ss);
			}
			this.soldeServices = soldes.ToArray();
			this.codeRetour = (codeAcces) reader.ReadInt32();
			this.NPreEncaissement = reader.ReadInt32();

		}
		public IndivInfoSolde():base()
		{
			NPreEncaissement = -1;
		}

		public string ToStringDetail()
		{
			string s = base.ToString();

			// codeRetour is appended with no separator after the base text.
			s = s + this.codeRetour.ToString();
			if (this.haveSoldeInfos)
			{
				if (this.isForfait)
					s =s + " - Solde forfait : " + this.soldeForfait.ToString();
				else
					s =  s + " - Solde ticket : " + this.soldeTicket.ToString();

				if (this.creditRepas >= 0)
					s = s + " - Crédit repas : " + this.creditRepas;
			}
			return s;
		}
	}
}
