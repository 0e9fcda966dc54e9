/*
 * Computes one individual's balance for the current quarter across two wallets, PMForfait and
 * PMTicket, and spreads scholarships and aids over them. CalculSolde loads the shared quarter and
 * ParamBourses settings on first use and reads both PORTE_MONNAIE rows. It can fetch the forfait
 * amount, then gathers scholarship, principle-discount, quotient and reduction amounts plus aid
 * totals. It hands these to a Ventilation object and writes its split back into both wallets. A
 * call with a Tarif can stop early and set nocheckFinanceDoneSuitePostpaiement. The cafeteria and
 * fees loaders reuse the individual id stored by CalculSolde, so it must run first.
 */
using QUAMERA;
using static MIVENIX.MIVENIXCommon;
using System;
using System.Data;
using System.Data.SqlClient;
namespace MIVENIX
{
	public class PorteMonnaiesIndiv : DataConnectedMIVENIX
	{
		/// <summary>
		/// Ids of this individual's bourses with TRAITER=1, filled by CalculSolde before any
		/// IsBourseTreated call. A bourse found here is not added again as principle discount,
		/// quotient or reduction.
		/// </summary>
		private int[] ListBoursesTreated;
		private int FIndividu;
		public PorteMonnaieForfait PMForfait;
		public PorteMonnaieTicket PMTicket;
		public PorteMonnaieFrais PMFrais;
		public PorteMonnaieCafet PMCafet;
		/// <summary>
		/// Set true when CalculSolde stops early because the wallet matching the tarif is not
		/// prepaid. Nothing in this class sets it back to false, so a reused instance keeps true.
		/// </summary>
		public bool nocheckFinanceDoneSuitePostpaiement = false;
		private Tarif _tarif;
		/// <summary>
		/// Stored by the three-argument CalculSolde; the one-argument overload reads the stored
		/// values, so a later direct call reuses the previous tarif and force flag.
		/// </summary>
		private bool _forcerCalculSolde = false;
		private static bool use_POSTPAIEMENT_IF_PRELEV = false;
		public QuotientFamilial quotientFamilial;
		/// <summary>
		/// Copied from Ventilation.ExcedentPayable at the end of a full CalculSolde; an early
		/// return leaves the previous value in place.
		/// </summary>
		public decimal ExcedentBoursePayable;
		/// <summary>
		/// The quotient-familial parameters are static and reloaded on every construction.
		/// quotientFamilial is created only when useQuotientFamilial is true, and stays null
		/// otherwise.
		/// </summary>
		public PorteMonnaiesIndiv(DataConnectionMIVENIX v_dataConnection) : base(v_dataConnection)
		{
			QuotientFamilial.loadQuotientFamilialParams(v_dataConnection);
			if (QuotientFamilial.useQuotientFamilial)
			{
				this.quotientFamilial = new QuotientFamilial(v_dataConnection);
			}
		}
		private bool IsBourseTreated(int val)
		{
			return val.In(this.ListBoursesTreated);
		}
		/// <summary>
		/// Casts the enum to its int value and checks it against the same list as the int overload.
		/// </summary>
		private bool IsBourseTreated(TypeBourse val)
		{
			return ((int)val).In(this.ListBoursesTreated);
		}
		public void CalculSolde(int vindividu, Tarif vTarif)
		{
			this.CalculSolde(vindividu, vTarif, false);
		}
		/// <summary>
		/// Stores the tarif and force flag in fields before delegating, because the later steps
		/// read them from there.
		/// </summary>
		public void CalculSolde(int vindividu, Tarif vTarif, bool forcerCalculSolde)
		{
			this._forcerCalculSolde = forcerCalculSolde;
			this._tarif = vTarif;
			this.CalculSolde(vindividu);
		}
		/// <summary>
		/// Sums NB_JOURS/JOURS_THEO, cast to numeric(10,3), over the FINANCES rows of TYPE_ENREG 2
		/// linked through VENTILATION to wallet pmid, then multiplies by mtForfait. Example: ratios
		/// 20/40 and 10/40 add to 0.75, so mtForfait 200 gives 150. With no matching rows the sum
		/// is null and the result is zero.
		/// </summary>
		public decimal calculRO_FromNJoursEncaissements(int pmid, decimal mtForfait)
		{
			object ratioJours = this.getDataConnection().SelectValue(" select sum(cast(f.NB_JOURS as numeric(10, 3)) / cast(f.JOURS_THEO as numeric(10, 3) ))   from VENTILATION v join FINANCES f on v.ENCAISSEMENT = f.id and f.TYPE_ENREG = 2  where v.PORTE_MONNAIE = " + pmid + "");
			return (ratioJours == null || ratioJours == DBNull.Value) ? decimal.Zero : (decimal)ratioJours * mtForfait;
		}
		/// <summary>
		/// Creates new PMForfait and PMTicket objects on every call, so values from earlier calls
		/// are dropped. PMCafet and PMFrais are not touched.
		/// </summary>
		public void CalculSolde(int vindividu)
		{
			this.PMForfait = new PorteMonnaieForfait();
			this.PMTicket = new PorteMonnaieTicket();
			this.FIndividu = vindividu;
			// Both shared singletons are created only while still null; after that, every instance
			// reuses them.
			if (TrimestreInfo.trimestreInfo == null)
			{
				TrimestreInfo.trimestreInfo = new TrimestreInfo(this.getDataConnection(), true);
			}
			if (ParamBourses.paramBourses == null)
			{
				ParamBourses.paramBourses = new ParamBourses(this.getDataConnection(), true);
			}
			string trimestre = TrimestreInfo.trimestreInfo.trimestre.ToString();
			string annee = TrimestreInfo.trimestreInfo.annee.ToString();
			this.PMForfait.trimestre = TrimestreInfo.trimestreInfo.trimestre;
			this.PMForfait.Annee = TrimestreInfo.trimestreInfo.annee;
			this.PMTicket.trimestre = TrimestreInfo.trimestreInfo.trimestre;
			this.PMTicket.Annee = TrimestreInfo.trimestreInfo.annee;
			// Quotient-familial amounts load only when three conditions hold. The feature must be
			// on. Any given tarif must use it. Either a tarif is given or the database says this
			// individual has a quotient tarif.
			if (QuotientFamilial.useQuotientFamilial && (this._tarif == null || this._tarif.useQuotientfamilial) && (this._tarif != null || QuotientFamilialFunctions.individusHasTarifQuotient(this.FIndividu, this.getDataConnection())))
			{
				this.loadQuotientFamilialInfos();
			}
			// The row is re-read by the returned id; an id with no row makes Rows[0] throw.
			this.PMForfait.IDPorteMonnaie = PorteMonnaieDB.getPorteMonnaieID(this.getDataConnection(), this.FIndividu, 1, 1, TrimestreInfo.trimestreInfo.trimestre, TrimestreInfo.trimestreInfo.annee);
			DataTable dataTable = this.getDataConnection().Select("select *  from PORTE_MONNAIE where ID=" + this.PMForfait.IDPorteMonnaie);
			DataRow dataRow = dataTable.Rows[0];
			if (dataRow["Prepaiement"] != DBNull.Value)
			{
				this.PMForfait.Prepaiement = ((int)dataRow["Prepaiement"] == 1);
			}
			if (dataRow["RESPECT_REGIME"] != DBNull.Value)
			{
				this.PMForfait.respect_regime = ((int)dataRow["RESPECT_REGIME"] == 1);
			}
			if (dataRow["paye"] != DBNull.Value)
			{
				this.PMForfait.Payed = (decimal)dataRow["paye"];
			}
			if (dataRow["Remise_Ordre"] != DBNull.Value)
			{
				this.PMForfait.RemiseOrdre = (decimal)dataRow["Remise_Ordre"];
			}
			if (dataRow["bourses"] != DBNull.Value)
			{
				this.PMForfait.BoursesTraited = (decimal)dataRow["bourses"];
			}
			if (dataRow["aides"] != DBNull.Value)
			{
				this.PMForfait.Aides = (decimal)dataRow["aides"];
			}
			if (dataRow["Solde_Anterieur"] != DBNull.Value)
			{
				this.PMForfait.Solde_Anterieur = (decimal)dataRow["Solde_Anterieur"];
			}
			if (!dataRow.IsNull("PRELEVEMENT"))
			{
				this.PMForfait.PrelevementAuto = ((int)dataRow["PRELEVEMENT"] == 1);
			}
			this.PMForfait.IsCurrentPorteMonnaie = true;
			// The forfait amount is fetched only in two cases. Either no tarif is given, or a
			// forfait tarif is given together with prepayment, the general postpaid-balance
			// display or the force flag. Otherwise montant and MontantRemisePrincipe stay zero.
			if (this._tarif == null || (this._tarif.Forfait && (this.PMForfait.IsPrepaiement(this._tarif.paiementType) || ReaderBase.displaySoldePostpaiementGeneral || this._forcerCalculSolde)))
			{
				if (QuotientFamilial.useQuotientFamilial)
				{
					// With quotient familial on, GET_MT_FORFAIT_QT replaces GETMONTANTFORFAIT.
					// Both are read by column position: column 0 is the amount and column 1 is the
					// principle-discount base.
					dataTable = this.getDataConnection().Select(string.Concat(new object[]
					{
						"select * from GET_MT_FORFAIT_QT(",
						this.FIndividu,
						",",
						trimestre,
						",",
						annee,
						")"
					}));
				}
				else
				{
					dataTable = this.getDataConnection().Select(string.Concat(new object[]
					{
						"select * from GETMONTANTFORFAIT(",
						this.FIndividu,
						",",
						trimestre,
						",",
						annee,
						")"
					}));
				}
				if (dataTable.Rows.Count > 0)
				{
					if (dataTable.Rows[0][0] != DBNull.Value)
					{
						// The value is unboxed as float, so the column must be a float type. It is
						// then converted to decimal and rounded with RoundCurrency.
						this.PMForfait.montant = MIVENIX_Common.RoundCurrency((decimal)((float)dataTable.Rows[0][0]));
					}
					if (dataTable.Rows[0][1] != DBNull.Value)
					{
						this.PMForfait.MontantRemisePrincipe = MIVENIX_Common.RoundCurrency((decimal)((float)dataTable.Rows[0][1]));
					}
				}
			}
			this.PMTicket.IDPorteMonnaie = PorteMonnaieDB.getPorteMonnaieID(this.getDataConnection(), this.FIndividu, 1, 2, TrimestreInfo.trimestreInfo.trimestre, TrimestreInfo.trimestreInfo.annee);
			dataTable = this.getDataConnection().Select("select * from PORTE_MONNAIE where ID=" + this.PMTicket.IDPorteMonnaie);
			dataRow = dataTable.Rows[0];
			if (dataRow["Prepaiement"] != DBNull.Value)
			{
				this.PMTicket.Prepaiement = ((int)dataRow["Prepaiement"] == 1);
			}
			if (dataRow["RESPECT_REGIME"] != DBNull.Value)
			{
				this.PMTicket.respect_regime = ((int)dataRow["RESPECT_REGIME"] == 1);
			}
			if (dataRow["paye"] != DBNull.Value)
			{
				this.PMTicket.Payed = (decimal)dataRow["paye"];
			}
			if (dataRow["bourses"] != DBNull.Value)
			{
				this.PMTicket.BoursesTraited = (decimal)dataRow["bourses"];
			}
			if (dataRow["aides"] != DBNull.Value)
			{
				this.PMTicket.Aides = (decimal)dataRow["aides"];
			}
			if (dataRow["Solde_Anterieur"] != DBNull.Value)
			{
				this.PMTicket.Solde_Anterieur = (decimal)dataRow["Solde_Anterieur"];
			}
			if (dataRow["CONSOMME"] != DBNull.Value)
			{
				this.PMTicket.consomme = (decimal)dataRow["CONSOMME"];
			}
			if (dataRow["CONSOMME_REMISEPRINCIPE"] != DBNull.Value)
			{
				this.PMTicket.ConsommeRemisePrincipe = (decimal)dataRow["CONSOMME_REMISEPRINCIPE"];
			}
			if (!dataRow.IsNull("PRELEVEMENT"))
			{
				this.PMTicket.PrelevementAuto = ((int)dataRow["PRELEVEMENT"] == 1);
			}
			// A null DECOUVERT gives an allowed overdraft of zero.
			this.PMTicket.DecouvertAutorise = dataRow.getDecimal_ifNotNull("DECOUVERT", decimal.Zero);
			this.PMTicket.IsCurrentPorteMonnaie = true;
			// Without the force flag and without quotient familial, a tarif whose matching wallet
			// is not prepaid stops here. Tarif.Forfait picks the forfait wallet, otherwise the
			// ticket one. The scholarship and aid split is skipped, so BoursesCalcul and
			// AidesCalcul stay at their defaults on the new wallet objects.
			if (this._tarif != null && !this._forcerCalculSolde && !this._tarif.useQuotientfamilial)
			{
				if (this._tarif.Forfait && !this.PMForfait.IsPrepaiement(this._tarif.paiementType))
				{
					this.nocheckFinanceDoneSuitePostpaiement = true;
					return;
				}
				if (!this._tarif.Forfait && !this.PMTicket.IsPrepaiement(this._tarif.paiementType))
				{
					this.nocheckFinanceDoneSuitePostpaiement = true;
					return;
				}
			}
			decimal bourseADeduire;
			decimal bourseAPayer;
			// Three zeroed accumulators: amounts to deduct from balances, amounts paid out, and a
			// base sum over selected bourse types that the discounts use.
			decimal sommeBourse = bourseAPayer = (bourseADeduire = default(decimal));
			// Later code reads only Rows[0] of this table, and always inside try blocks. If the
			// individual has no BOURSE_INDIV row, those settings are silently skipped.
			DataTable dataTableBourseIndiv = this.getDataConnection().Select("select * from BOURSE_INDIV where individu=" + this.FIndividu);
			dataTable = this.getDataConnection().Select("select BOURSE from BOURSES where TRAITER=1 and individu=" + this.FIndividu);
			this.ListBoursesTreated = new int[dataTable.Rows.Count];
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				this.ListBoursesTreated[i] = (int)dataTable.Rows[i][0];
			}
			// Each active, untreated bourse goes to bourseADeduire when paye is 0 and to
			// bourseAPayer otherwise. Example: rows (0, 100, type 1) and (1, 40, type 2) give 100
			// to deduct, 40 to pay, and sommeBourse 100, because only type 1 is in the list.
			dataTable = this.getDataConnection().Select("select paye, montant, TYPE_BOURSE " + " from MONTANT_BOURSES_ONE_INDIV(" + this.FIndividu + ",0) where actif=1 and traiter=0");
			foreach (DataRow dataRowBourse in dataTable.Rows)
			{
				if ((int)dataRowBourse[0] == 0)
				{
					bourseADeduire = bourseADeduire + (decimal)dataRowBourse[1];
				}
				else
				{
					bourseAPayer = bourseAPayer + (decimal)dataRowBourse[1];
				}
				if (dataRowBourse[2].In(new object[]
				{
					1,
					3,
					5,
					6,
					7
				}))
				{
					sommeBourse += (decimal)dataRowBourse[1];
				}
			}
			// Aids are computed against the forfait amount minus RemiseOrdre.
			PorteMonnaiesIndiv.AidesTotal aidesTotal = this.CalculAidesTotal(this.PMForfait.montant - this.PMForfait.RemiseOrdre);
			int tauxRemisePrincipe = 0;
			Ventilation ventilation = new Ventilation();
			// If reading either column fails, for example because there is no row or a value is
			// null, the rate falls back to zero. PayerExcedant is set only if its own read
			// succeeded.
			try
			{
				ventilation.PayerExcedant = ((int)dataTableBourseIndiv.Rows[0]["PAYE_EXCEDANT"] == 1);
				tauxRemisePrincipe = (int)dataTableBourseIndiv.Rows[0]["REMISE_PRINCIPE"];
			}
			catch
			{
				tauxRemisePrincipe = 0;
			}
			RemisePrincipe remisePrincipe = new RemisePrincipe();
			// The principle discount applies only with a positive rate that is not already
			// treated. Under quotient familial its base amounts are rescaled. Example: forfait
			// base 120, montantRepasForfait 3 and montantBaseForfait 4 give 120/3*4 = 160, rounded
			// to the centime.
			if (tauxRemisePrincipe > 0 && !this.IsBourseTreated(TypeBourse.RemisePrincipe))
			{
				remisePrincipe.Payer = ParamBourses.paramBourses.REMISEPRINCIPEPAYE;
				remisePrincipe.SommeBourse = sommeBourse;
				remisePrincipe.ConsommeTicket = this.PMTicket.ConsommeRemisePrincipe;
				remisePrincipe.MontantForfait = this.PMForfait.MontantRemisePrincipe;
				if (QuotientFamilial.useQuotientFamilial && this.quotientFamilial != null && this.quotientFamilial.individuHasQuotient)
				{
					if (this.PMForfait.MontantRemisePrincipe != decimal.Zero && this.quotientFamilial.montantRepasForfait != decimal.Zero)
					{
						remisePrincipe.MontantForfait = QUAMERACurrency.RoundCentime(this.PMForfait.MontantRemisePrincipe / this.quotientFamilial.montantRepasForfait * this.quotientFamilial.montantBaseForfait);
					}
					if (this.PMTicket.ConsommeRemisePrincipe != decimal.Zero && this.quotientFamilial.montantRepasTicket != decimal.Zero)
					{
						remisePrincipe.ConsommeTicket = QUAMERACurrency.RoundCentime(this.PMTicket.ConsommeRemisePrincipe / this.quotientFamilial.montantRepasTicket * this.quotientFamilial.montantBaseTicket);
					}
				}
				remisePrincipe.TauxRemise = tauxRemisePrincipe;
				// REMISEPRINCIPEPAYE decides whether the discount is paid out or deducted.
				if (remisePrincipe.Payer)
				{
					bourseAPayer += remisePrincipe.getRemise();
				}
				else
				{
					bourseADeduire += remisePrincipe.getRemise();
				}
			}
			// Any exception in this block is swallowed, and the quotient amount is then not added.
			try
			{
				if (ParamBourses.paramBourses.USE_QUOTIENT_BOURSE && !this.IsBourseTreated(TypeBourse.Quotient_Bourses1))
				{
					QuotientBourse quotientBourse = new QuotientBourse();
					quotientBourse.QuotientBeforeDeductionBourse = ParamBourses.paramBourses.QUOTIENT_BEFORE_VENTIL;
					dataTable = this.getDataConnection().Select("select id,quotient1,quotient2,quotient3,quotient4 from BOURSE_INDIV where individu=" + this.FIndividu);
					if (dataTable.Rows.Count > 0)
					{
						// Payer starts false, and CalculMontants may change it; the value after
						// that call picks the accumulator.
						quotientBourse.Payer = false;
						// remisePrincipe is always created above, so its getRemise() is added to
						// the base even when the discount block was skipped.
						if (remisePrincipe != null)
						{
							quotientBourse.SommeBourse = sommeBourse + remisePrincipe.getRemise();
						}
						else
						{
							quotientBourse.SommeBourse = sommeBourse;
						}
						quotientBourse.ConsommeTicket = this.PMTicket.ConsommeRemisePrincipe;
						quotientBourse.MontantForfait = this.PMForfait.MontantRemisePrincipe;
						if (dataTable.Rows[0]["Quotient1"] != DBNull.Value)
						{
							quotientBourse.Quotient1 = (decimal)dataTable.Rows[0]["Quotient1"];
						}
						if (dataTable.Rows[0]["Quotient2"] != DBNull.Value)
						{
							quotientBourse.Quotient2 = (decimal)dataTable.Rows[0]["Quotient2"];
						}
						if (dataTable.Rows[0]["Quotient3"] != DBNull.Value)
						{
							quotientBourse.Quotient3 = (decimal)dataTable.Rows[0]["Quotient3"];
						}
						if (dataTable.Rows[0]["Quotient4"] != DBNull.Value)
						{
							quotientBourse.Quotient4 = (decimal)dataTable.Rows[0]["Quotient4"];
						}
						quotientBourse.CalculMontants();
						if (quotientBourse.Payer)
						{
							bourseAPayer += quotientBourse.getMontantTotal();
						}
						else
						{
							bourseADeduire += quotientBourse.getMontantTotal();
						}
					}
				}
			}
			catch (Exception)
			{
			}
			// The reduction id comes from REDUCTION_BOURSES_DEF and is checked against the treated
			// list itself. Its percentage, designation and paye flag come from BOURSES_DEF. Any
			// exception skips the reduction.
			if (ParamBourses.paramBourses.USE_REDUCTION)
			{
				try
				{
					ReductionBourses reductionBourses = new ReductionBourses();
					reductionBourses.ReductionID = (int)dataTableBourseIndiv.Rows[0]["REDUCTION_BOURSES_DEF"];
					if (!this.IsBourseTreated(reductionBourses.ReductionID))
					{
						dataTable = this.getDataConnection().Select("select * from BOURSES_DEF where id=" + reductionBourses.ReductionID);
						if (dataTable.Rows.Count > 0)
						{
							reductionBourses.ReductionPourcent = (decimal)dataTable.Rows[0]["REDUCTION"];
							reductionBourses.Designation = dataTable.Rows[0]["designation"].ToString();
							if (dataTable.Rows[0]["paye"] != DBNull.Value)
							{
								reductionBourses.Payer = ((int)dataTable.Rows[0]["paye"] == 1);
							}
							if (remisePrincipe != null)
							{
								reductionBourses.SommeBourse = sommeBourse + remisePrincipe.getRemise();
							}
							else
							{
								reductionBourses.SommeBourse = sommeBourse;
							}
							reductionBourses.ConsommeTicket = this.PMTicket.ConsommeRemisePrincipe;
							reductionBourses.MontantForfait = this.PMForfait.MontantRemisePrincipe;
							reductionBourses.QuotientBeforeDeductionBourse = ParamBourses.paramBourses.QUOTIENT_BEFORE_VENTIL;
							reductionBourses.CalculMontant();
							if (reductionBourses.Payer)
							{
								bourseAPayer += reductionBourses.GetMontant();
							}
							else
							{
								bourseADeduire += reductionBourses.GetMontant();
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
			// If neither the forfait, the ticket nor the fees wallet is active, the ticket wallet
			// is marked active.
			ventilation.SoldeForfait = this.PMForfait.getSolde();
			ventilation.Soldeticket = this.PMTicket.getSolde();
			ventilation.ForfaitActif = this.PMForfait.IsActif();
			ventilation.TicketActif = this.PMTicket.IsActif();
			if (!ventilation.ForfaitActif && !ventilation.TicketActif && !ventilation.FraisActif)
			{
				ventilation.TicketActif = true;
			}
			ventilation.BourseADeduire = bourseADeduire;
			ventilation.BourseAPayer = bourseAPayer;
			try
			{
				// DEDUCTION_TYPE 1 sets a deduction limit and 2 forces a deduction amount. Any
				// other value, a null, or a missing row sets neither.
				if (!dataTableBourseIndiv.Rows[0].IsNull("DEDUCTION_TYPE") && !dataTableBourseIndiv.Rows[0].IsNull("DEDUCTION_MONTANT"))
				{
					if ((int)dataTableBourseIndiv.Rows[0]["DEDUCTION_TYPE"] == 1)
					{
						ventilation.DeductionLimit = (decimal)dataTableBourseIndiv.Rows[0]["DEDUCTION_MONTANT"];
					}
					else if ((int)dataTableBourseIndiv.Rows[0]["DEDUCTION_TYPE"] == 2)
					{
						ventilation.DeductionForced = (decimal)dataTableBourseIndiv.Rows[0]["DEDUCTION_MONTANT"];
					}
				}
			}
			catch
			{
			}
			// Direct and percentage aids go in as one total, and ticket-meal aids separately.
			// ventilerAides runs before VentilerBourses, and the resulting split is then copied
			// into both wallets.
			ventilation.PayerFrais = ParamBourses.paramBourses.FRAISPAYE;
			ventilation.TotalAides = aidesTotal.TotalAidesDirect + aidesTotal.TotalAidesPourcent;
			ventilation.TotalAidesTicketRepas = aidesTotal.TotalAidesTicketRepas;
			ventilation.ventilerAides();
			ventilation.VentilerBourses();
			this.PMForfait.BoursesCalcul = ventilation.VentilOnForfait;
			this.PMForfait.AidesCalcul = ventilation.AidesOnForfait;
			this.PMTicket.BoursesCalcul = ventilation.VentilOnTicket;
			this.PMTicket.AidesCalcul = ventilation.AidesOnTicket;
			this.ExcedentBoursePayable = ventilation.ExcedentPayable;
		}
		/// <summary>
		/// Sum of both wallets' getSolde(); valid only after CalculSolde has created them.
		/// </summary>
		public decimal getSoldeResto()
		{
			return this.PMForfait.getSolde() + this.PMTicket.getSolde();
		}
		public decimal getSoldeAnterieurResto()
		{
			return this.PMForfait.Solde_Anterieur + this.PMTicket.Solde_Anterieur;
		}
		/// <summary>
		/// Uses quotientFamilial, which exists only if useQuotientFamilial was true when this
		/// object was constructed.
		/// </summary>
		protected void loadQuotientFamilialInfos()
		{
			this.quotientFamilial.loadIndividu(this.FIndividu);
			this.PMTicket.quotientFamilialMontant = this.quotientFamilial.montantRepasTicket;
			this.PMForfait.quotientFamilialMontant = this.quotientFamilial.montantRepasForfait;
		}
		/// <summary>
		/// Returns the three rounded aid totals from CalculAidesTotal added together.
		/// </summary>
		private decimal CalculAides(decimal MontantNetForfait)
		{
			PorteMonnaiesIndiv.AidesTotal aidesTotal = this.CalculAidesTotal(MontantNetForfait);
			return aidesTotal.TotalAidesDirect + aidesTotal.TotalAidesPourcent + aidesTotal.TotalAidesTicketRepas;
		}
		/// <summary>
		/// Direct aids are summed first. With USE_AIDES_POURCENT, each percentage aid applies, in
		/// attribution order, to the forfait left after direct and earlier percentage aids.
		/// Example: net 300, direct 100, then 10% and 50% aids give 20 (10% of 200) and 90 (50% of
		/// 180), totalling 110.
		/// </summary>
		private PorteMonnaiesIndiv.AidesTotal CalculAidesTotal(decimal MontantNetForfait)
		{
			PorteMonnaiesIndiv.AidesTotal aidesTotal = new PorteMonnaiesIndiv.AidesTotal();
			decimal montantAidePourcent = default(decimal);
			decimal resteForfait = default(decimal);
			string filtreQuotientFamilial = "";
			try
			{
				// With quotient-familial aids on, aids tied to a quotient prestation are excluded
				// here, because CalculAidesTicket adds quotient aids further down.
				if (QuotientFamilial.useQuotientFamilialAide)
				{
					filtreQuotientFamilial = " and ai.PRESTATION_QUOTIENT_F is null ";
				}
				if (ParamBourses.paramBourses.USE_AIDES_POURCENT)
				{
					object sumMontant = this.getDataConnection().SelectValue(" select sum(MONTANT) as SumMontant from AIDE_INDIV  ai  join AIDES a on ai.AIDE=a.id  where (pourcent=0 or pourcent is null)  and  trimestre = " + TrimestreInfo.trimestreInfo.trimestre + " and annee = " + TrimestreInfo.trimestreInfo.annee + filtreQuotientFamilial + " and individu = " + this.FIndividu);
					if (sumMontant != null)
					{
						aidesTotal.TotalAidesDirect = (decimal)sumMontant;
					}
					foreach (DataRow dataRow in this.getDataConnection().Select(" select a.pourcent, ai.id from AIDE_INDIV ai " + " join AIDES a on ai.AIDE=a.id  where " + " pourcent<>0 and pourcent is not null and trimestre = " + TrimestreInfo.trimestreInfo.trimestre + " and annee = " + TrimestreInfo.trimestreInfo.annee + " and individu = " + this.FIndividu + filtreQuotientFamilial + " order by DATE_ATTRIBUTION, ai.id").Rows)
					{
						resteForfait = MontantNetForfait - aidesTotal.TotalAidesDirect - aidesTotal.TotalAidesPourcent;
						// Once direct and earlier aids reach the net forfait, later percentage
						// aids add nothing.
						if (resteForfait > decimal.Zero)
						{
							montantAidePourcent = (decimal)dataRow[0] / 100M * resteForfait;
							aidesTotal.TotalAidesPourcent += montantAidePourcent;
						}
					}
				}
				else
				{
					object sumMontant = this.getDataConnection().SelectValue(string.Concat(new object[]
					{
						" select sum(MONTANT) as SumMontant from AIDE_INDIV ai ",
						" where  trimestre = ",
						TrimestreInfo.trimestreInfo.trimestre,
						" and annee = ",
						TrimestreInfo.trimestreInfo.annee,
						filtreQuotientFamilial,
						" and individu = ",
						this.FIndividu
					}));
					if (sumMontant != null)
					{
						aidesTotal.TotalAidesDirect = (decimal)sumMontant;
					}
				}
				if (ParamBourses.paramBourses.USE_AIDE_TICKET_REPAS)
				{
					object sumMontant = this.getDataConnection().SelectValue(" select " + " sum(a.MONTANT_TICKET_REPAS) as SumMontant " + " from AIDE_INDIV  ai  join AIDES a on ai.AIDE=a.id " + " where a.TICKET_REPAS = 1 and a.MONTANT_TICKET_REPAS > 0 " + " and  trimestre = " + TrimestreInfo.trimestreInfo.trimestre + " and annee = " + TrimestreInfo.trimestreInfo.annee + filtreQuotientFamilial + " and individu = " + this.FIndividu);
					if (sumMontant != null)
					{
						decimal montantTicketRepas = (decimal)sumMontant;
						// The per-meal aid sum is multiplied by REPAS_CONSOMMES from the service
						// 1, sub-service 2 row for the quarter. Example: 2 per meal and 15 meals
						// give 30.
						int repasConsommes = this.getDataConnection().SelectInt(string.Concat(new object[]
						{
							"select REPAS_CONSOMMES from PORTE_MONNAIE ",
							" where TRIMESTRE=",
							TrimestreInfo.trimestreInfo.trimestre,
							" and ANNEE=",
							TrimestreInfo.trimestreInfo.annee,
							" and service=1 and sous_service=2 and individu=",
							this.FIndividu
						}));
						aidesTotal.TotalAidesTicketRepas = (decimal)repasConsommes * montantTicketRepas;
					}
				}
				decimal aidesTicketQF = default(decimal);
				if (QuotientFamilial.useQuotientFamilialAide && (this._tarif == null || this._tarif.useQuotientfamilial))
				{
					aidesTicketQF = this.quotientFamilial.CalculAidesTicket();
				}
				aidesTotal.TotalAidesTicketRepas += aidesTicketQF;
			}
			catch
			{
				ParamBourses.paramBourses.USE_AIDES_POURCENT = false;
			}
			// Each total is rounded on its own, so their sum may differ from rounding the combined
			// amount.
			aidesTotal.TotalAidesTicketRepas = MIVENIX_Common.RoundCurrency(aidesTotal.TotalAidesTicketRepas);
			aidesTotal.TotalAidesDirect = MIVENIX_Common.RoundCurrency(aidesTotal.TotalAidesDirect);
			aidesTotal.TotalAidesPourcent = MIVENIX_Common.RoundCurrency(aidesTotal.TotalAidesPourcent);
			return aidesTotal;
		}
		/// <summary>
		/// Looks up the cafeteria wallet by year only, not by quarter, using the individual from
		/// the last CalculSolde. With no row, PMCafet keeps its defaults.
		/// </summary>
		public void loadPorteMonnaieCafet()
		{
			this.PMCafet = new PorteMonnaieCafet();
			DataTable dataTable = this.getDataConnection().Select(string.Concat(new string[]
			{
				"select *  from PORTE_MONNAIE where",
				" individu = ",
				this.FIndividu.ToString(),
				" and service = ",
				((int)Service.C_Cafeteria).ToString(),
				" and annee = (select anneecourante from parametres_generaux) "
			}));
			if (dataTable.Rows.Count > 0)
			{
				DataRow dataRow = dataTable.Rows[0];
				this.PMCafet.IDPorteMonnaie = (int)dataRow["id"];
				if (dataRow["CONSOMME"] != DBNull.Value)
				{
					this.PMCafet.consomme = (decimal)dataRow["CONSOMME"];
				}
				if (dataRow["Prepaiement"] != DBNull.Value)
				{
					this.PMCafet.Prepaiement = ((int)dataRow["Prepaiement"] == 1);
				}
				if (dataRow["RESPECT_REGIME"] != DBNull.Value)
				{
					this.PMCafet.respect_regime = ((int)dataRow["RESPECT_REGIME"] == 1);
				}
				if (dataRow["paye"] != DBNull.Value)
				{
					this.PMCafet.Payed = (decimal)dataRow["paye"];
				}
				if (dataRow["Solde_Anterieur"] != DBNull.Value)
				{
					this.PMCafet.Solde_Anterieur = (decimal)dataRow["Solde_Anterieur"];
				}
				if (!dataRow.IsNull("PRELEVEMENT"))
				{
					this.PMCafet.PrelevementAuto = ((int)dataRow["PRELEVEMENT"] == 1);
				}
			}
		}
		/// <summary>
		/// Joins the fees wallet with individu to get regime and division, each defaulting to 0
		/// when null. These feed MTFRAISINDIV, which gives the fee amount. With no row, PMFrais
		/// keeps its defaults.
		/// </summary>
		public void loadPorteMonnaieFrais()
		{
			this.PMFrais = new PorteMonnaieFrais();
			DataTable dataTable = this.getDataConnection().Select(string.Concat(new string[]
			{
				"select pm.*, i.regime, i.division ",
				" from PORTE_MONNAIE  pm join individu i on pm.individu = i.id where",
				" individu = ",
				this.FIndividu.ToString(),
				" and service = ",
				((int)Service.C_Frais).ToString(),
				" and annee = (select anneecourante from parametres_generaux) "
			}));
			if (dataTable.Rows.Count > 0)
			{
				DataRow dataRow = dataTable.Rows[0];
				this.PMFrais.IDPorteMonnaie = (int)dataRow["id"];
				this.PMFrais.montant = decimal.Zero;
				if (dataRow["paye"] != DBNull.Value)
				{
					this.PMFrais.Payed = (decimal)dataRow["paye"];
				}
				if (dataRow["Solde_Anterieur"] != DBNull.Value)
				{
					this.PMFrais.Solde_Anterieur = (decimal)dataRow["Solde_Anterieur"];
				}
				if (!dataRow.IsNull("PRELEVEMENT"))
				{
					this.PMFrais.PrelevementAuto = ((int)dataRow["PRELEVEMENT"] == 1);
				}
				int division;
				if (!dataRow.IsNull("division"))
				{
					division = (int)dataRow["division"];
				}
				else
				{
					division = 0;
				}
				int regime;
				if (!dataRow.IsNull("regime"))
				{
					regime = (int)dataRow["regime"];
				}
				else
				{
					regime = 0;
				}
				string cmdtext = "select MT from MTFRAISINDIV(" + this.FIndividu.ToString() + "," + regime.ToString() + "," + division.ToString() + ")";
				this.PMFrais.montant = this.getDataConnection().SelectDecimal(cmdtext);
			}
		}
		/// <summary>
		/// Holds the three aid totals separately, because CalculSolde passes direct plus percentage
		/// aids to Ventilation apart from ticket-meal aids.
		/// </summary>
		public class AidesTotal
		{
			public decimal TotalAidesDirect;
			public decimal TotalAidesPourcent;
			public decimal TotalAidesTicketRepas;
		}
	}
}
