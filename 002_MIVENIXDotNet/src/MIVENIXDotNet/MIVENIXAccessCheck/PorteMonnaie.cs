/*
 * Holds the amounts of a PorteMonnaie and derives its balance from them. getSolde adds Payed, the
 * bourses and RemiseOrdre, subtracts consomme and montant, and adds Solde_Anterieur when
 * AvecSoldeAnterieur is set. PorteMonnaieResto also adds the aides and decides prepayment either
 * from the regime or from the instance's own flags. PorteMonnaieForfait turns the balance into an
 * end date between TrimestreInfo's Debut and Fin, and PorteMonnaieTicket turns it into a count of
 * units at montantUnitaire. Subclasses plug in through the virtual getmontant and SetMontant and
 * the abstract IsActif.
 */
using System;


namespace MIVENIX
{
    public abstract class PorteMonnaieBase
    {
        
    }

    public abstract class PorteMonnaie : PorteMonnaieBase
    {

        protected bool FPrepaiement;
        protected decimal Fmontant;
        protected decimal FConsomme;
        protected bool FPrelevementAuto;
        protected decimal fDecouvertAutorise;
        // required to choose between two code (who respect regime if respect_regime is true)
        protected bool frespect_regime;
        //if prepaiement by individu and prepaiement by regime are passed to true when creating a found  
        //the credentials found is prepayed
        protected bool FPrepaiementRegime;


        public int IDPorteMonnaie;

        public int Individu;
        public int Service;
        public int Annee;

        public decimal Solde_Anterieur;
        public decimal RemiseOrdre;
        public decimal Payed;
        public decimal BoursesTraited;
        public decimal BoursesCalcul;

        public decimal MontantCloture;

        public bool IsCurrentPorteMonnaie;

        public bool AvecSoldeAnterieur;

        /// <summary>
        /// Each concrete class decides when it counts as active; Cafet and Frais always do.
        /// </summary>
        public abstract bool IsActif();

        /// <summary>
        /// Virtual so that Forfait can return MontantCloture for a non-current instance, and Ticket
        /// can send writes to montantUnitaire instead.
        /// </summary>
        protected virtual decimal getmontant()
        { return Fmontant; }

        protected virtual void SetMontant(decimal value)
        { Fmontant = value; }

        protected decimal getconsomme()
        { return FConsomme; }

        public bool Prepaiement
        {
            get { return this.FPrepaiement; }
            set { FPrepaiement = value; }
        }

        public decimal consomme
        {
            get { return getconsomme(); }
            set { FConsomme = value; }
        }

        public decimal montant
        {
            get { return getmontant(); }
            set { SetMontant(value); }
        }

        public bool PrelevementAuto
        {
            get {return FPrelevementAuto;}
            set {FPrelevementAuto = value;}
        }

        public decimal DecouvertAutorise
        {
            get { return fDecouvertAutorise; }
            set { fDecouvertAutorise = value; }
        }

        public bool PrepaiementRegime
        {
            get { return FPrepaiementRegime; }
            set { FPrepaiementRegime = value; }
        }

        public bool respect_regime
        {
             get { return frespect_regime; }
             set { frespect_regime = value; }
        }
        
        /// <summary>
        /// With frespect_regime the regime flag decides; otherwise FPrepaiement does. The base
        /// constructor sets FPrepaiement to true and leaves frespect_regime false.
        /// </summary>
        public bool IsPrepaiement()
        {
            if (frespect_regime == true)
            {
                return FPrepaiementRegime;
            }
            else
            {
                return FPrepaiement;
            }
        }

        public decimal getSolde()
        {

            // Example: Payed 50, bourses 10 + 5, RemiseOrdre 0, consomme 20 and montant 30 give
            // 15. Solde_Anterieur is then added when AvecSoldeAnterieur is set, which it is by
            // default.
            decimal temp = Payed + GetAllBourses() + RemiseOrdre - consomme - montant;

            if (AvecSoldeAnterieur)
                temp += Solde_Anterieur;

            return temp;    
        }

        public decimal GetAllBourses()
        {
            return BoursesTraited + BoursesCalcul;
        }

        public PorteMonnaie()
        {
            IsCurrentPorteMonnaie=true;
            AvecSoldeAnterieur=true;
            FPrepaiement=true;
        }

       
    }
    
    public abstract class PorteMonnaieResto : PorteMonnaie
    {
        public int trimestre;
        
        public int repasConsomme;

      

        public decimal Aides; 
        public decimal AidesCalcul;

        public bool TarifMultiple;  
        public bool TarifExist;

        

        public decimal quotientFamilialMontant; 
       

        /// <summary>
        /// Hides the base getSolde rather than overriding it. The aides are added only when the
        /// call goes through a PorteMonnaieResto-typed reference or from inside its subclasses; a
        /// call through a PorteMonnaie-typed reference uses the base sum without them.
        /// </summary>
        public decimal getSolde()
        {

            decimal temp = Payed + BoursesTraited + Aides + BoursesCalcul + AidesCalcul + RemiseOrdre - consomme - montant;

            if (AvecSoldeAnterieur)
                temp += Solde_Anterieur;

            return temp;    

        }

        public decimal getCreance()
        {
            // Example: with AvecSoldeAnterieur true, a solde of 40 with Solde_Anterieur 10 gives
            // 30. When the flag is false, Solde_Anterieur is still subtracted.
            return getSolde() - Solde_Anterieur;
        }

        /// <summary>
        /// use to test the credit prepaiement
        /// </summary>
        /// <param name="VPrepaiementRegime"></param>
        /// <returns></returns>
        public bool IsPrepaiement(bool VPrepaiementRegime)
        {
            // Overwrites the stored regime flag before deciding, so later parameterless
            // IsPrepaiement calls see the new value.
            FPrepaiementRegime = VPrepaiementRegime;
            return IsPrepaiement();
        }

        /// <summary>
        /// use to test the credit prepaiement
        /// </summary>
        /// <param name="VPrepaiementRegime"></param>
        /// <returns></returns>
        public bool IsPrepaiement(Tarif.PaiementType VPrepaiementRegime)
        {
            // Under the regime, nonDefini means not prepaid, prepaiement means prepaid, and any
            // other payment type counts as prepaid unless FPrelevementAuto is set. Without the
            // regime, FPrepaiement decides.
            if (frespect_regime == true)
            {
                if (VPrepaiementRegime == Tarif.PaiementType.nonDefini) return false;

                 if (VPrepaiementRegime == Tarif.PaiementType.prepaiement)
                    {
                     return true;
                }
                else
                {
                    if (FPrelevementAuto == true) return false; else return true;
                }
               
            }
            else
            {
                return  FPrepaiement;
            }
        }

        public decimal getAllAides()
        {
            return Aides + AidesCalcul;
        }

        public PorteMonnaieResto()
        {
            // Resto-derived instances follow the regime by default, with the regime flag set to
            // prepaid until changed.
            frespect_regime = true;
            FPrepaiementRegime = true;
        }
    }

    public class PorteMonnaieForfait : PorteMonnaieResto
    {
        public decimal RemiseOrdreMvt;
        public decimal NJoursRemiseOrdreMvt;
		
        protected decimal FMontantRemisePrincipe;

        protected override decimal getmontant()
        {
            // A non-current instance reports MontantCloture instead of the stored amount.
            if (IsCurrentPorteMonnaie == true)
                return Fmontant;
            else
                return MontantCloture;
        }

        protected decimal GetMontantRemisePrincipe()
        {
            // The result is clamped at zero: a principe of 30 with RemiseOrdre 40 gives 0, not
            // -10.
            decimal temp = FMontantRemisePrincipe - RemiseOrdre;
            if (temp < 0)
                temp = 0;
            return temp;
        }

        public decimal MontantRemisePrincipe
        {
            get
            {
                return GetMontantRemisePrincipe();
            }
            set
            {
                FMontantRemisePrincipe = value;
            }
        }

        public DateTime GetFinDroits(TrimestreInfo vTrimestreInfo)
        {
            int trimestreNJours = 0;
            // Uses the static TrimestreInfo.trimestreInfo, which must be assigned before this
            // call. The result stays at Debut unless the instance is current and prepaid.
            DateTime finDroits = TrimestreInfo.trimestreInfo.Debut;

            if ((IsCurrentPorteMonnaie == true) && (IsPrepaiement() == true))
            {
                if (Fmontant != 0)
                {
                    trimestreNJours = TrimestreInfo.trimestreInfo.Fin.Subtract(TrimestreInfo.trimestreInfo.Debut).Days;
                    // The end date covers the fraction (Fmontant + solde + DecouvertAutorise) /
                    // Fmontant of the period. With 90 days, Fmontant 300, solde -150 and
                    // DecouvertAutorise 0, that is (150/300)*90 = 45 days after Debut. The result
                    // is then clamped to Debut..Fin.
                    finDroits = TrimestreInfo.trimestreInfo.Debut.AddDays(((double)((Fmontant + getSolde() + DecouvertAutorise) / Fmontant) * trimestreNJours));
                    if (finDroits > TrimestreInfo.trimestreInfo.Fin)
                        finDroits = TrimestreInfo.trimestreInfo.Fin;

                    if (finDroits < TrimestreInfo.trimestreInfo.Debut)
                        finDroits = TrimestreInfo.trimestreInfo.Debut;
                }
                else
                {
                    // A zero Fmontant, which would make the fraction undefined, gives Fin.
                    finDroits = TrimestreInfo.trimestreInfo.Fin;
                }
            }

            return finDroits;
        }
        public override bool IsActif()
        {
            // Active while either the amount or the balance is non-zero; for a non-current
            // instance the amount is MontantCloture.
            return montant != decimal.Zero || getSolde() != decimal.Zero;
        }

        public bool IsReconstate()
        {
            return false;
        }
    }

    public class PorteMonnaieTicket : PorteMonnaieResto
    {
        public decimal ConsommeRemisePrincipe;

        public decimal montantUnitaire;

        /// <summary>
        /// For this class, assigning montant sets the per-ticket price in montantUnitaire; Fmontant
        /// is not written through this setter.
        /// </summary>
        protected override void SetMontant(decimal value) //value is the montant of one ticket by repas
        {
            
             montantUnitaire = value;
        }

        /// <summary>
        /// retrieve the remaining credits not using the boursesExcedent
        /// </summary>
        /// <returns></returns>
        public int GetCreditRepas()
        {
            return GetCreditRepas(0);
        }

        /// <summary>
        /// retrieve the remaining credits using the BoursesExcedent available
        /// </summary>
        /// <param name="excedentBourse"></param>
        /// <returns></returns>
        public int GetCreditRepas(decimal excedentBourse)
        {
            decimal solde;
           
            int count = 0;

            // Returns -1 whenever TarifMultiple is set, before any other check; a non-current
            // instance yields 0.
            if (TarifMultiple == true) return -1;

            if (IsCurrentPorteMonnaie == true)
            {
                solde = getSolde() + DecouvertAutorise + excedentBourse;
                decimal montant_ticket_unitaire = this.montantUnitaire;
                // A positive quotientFamilialMontant below the ticket price replaces that price.
                // Example: solde 10 with DecouvertAutorise and excedentBourse both 0, and a price
                // of 3.00 lowered to 2.50, gives (int)(10/2.50) = 4. The cast truncates, and a
                // non-positive balance or a zero price gives 0.
                if ((quotientFamilialMontant > decimal.Zero) && (quotientFamilialMontant < montant_ticket_unitaire)) 
                    montant_ticket_unitaire = quotientFamilialMontant;
                if ((montant_ticket_unitaire != decimal.Zero) && (solde > decimal.Zero))
                    count = (int)(solde / montant_ticket_unitaire);
            }
            return count;
        }

        public override bool IsActif()
        {
            // Active while a ticket price is set or the balance is non-zero.
            return montantUnitaire != decimal.Zero || getSolde() != decimal.Zero;
        }
    }

    public class PorteMonnaieCafet : PorteMonnaie
    {
        public PorteMonnaieCafet()
        {
            // Fixes the Service number for this subclass; PorteMonnaieFrais uses 2 in the same
            // way.
            Service = 5;
        }
       
        public override bool IsActif()
        {
            return true;
        }
    }

    public class PorteMonnaieFrais : PorteMonnaie
    {
        public PorteMonnaieFrais()
        {
            Service = 2;
        }
        
        public override bool IsActif()
        {
            return true;
        }
    }
}
