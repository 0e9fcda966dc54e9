/*
 * Splits an amount due into up to four successive percentage shares (QuotientBourse), or computes
 * one percentage reduction (ReductionBourses); both start from a shared base holding the forfait,
 * ticket and bourse amounts. Callers set the inputs through properties, call CalculMontants or
 * CalculMontant, then read SommeRestantDue and the amounts. Nothing is computed before that call.
 */
using System;

namespace MIVENIX
{
    class QuotientBourseBase
    {
        /// <summary>
        /// Write-only input, subtracted from the due amount unless QuotientBeforeDeductionBourse is
        /// set.
        /// </summary>
        protected decimal FSommeBourse;
        protected decimal FConsommeTicket;
        protected decimal FMontantForfait;

        /// <summary>
        /// Result field: overwritten by each calculation and left reduced by every share taken.
        /// </summary>
        protected decimal FSommeRestantDue;
        protected bool    FPayer;
        protected bool    FQuotientBeforeDeductionBourse;

        public decimal SommeRestantDue
        {
            get { return FSommeRestantDue; }
        }

        public Boolean Payer
        {
            get { return FPayer; }
            set { FPayer = value; }
        }

        public bool QuotientBeforeDeductionBourse { set { FQuotientBeforeDeductionBourse = value; } }
        
        public decimal SommeBourse
        {
            set
            {
                FSommeBourse = value;
            }
        }

        public decimal ConsommeTicket
        {
            get { return FConsommeTicket; }
            set { FConsommeTicket = value; }
        }

        public decimal MontantForfait
        {
            get { return FMontantForfait; }
            set { FMontantForfait = value; }
        }
    }

    class QuotientBourse : QuotientBourseBase
    {
        /// <summary>
        /// Percentages applied in order 1 to 4; a value of zero or below skips that share.
        /// </summary>
        protected decimal FQuotient1;
        protected decimal FQuotient2;
        protected decimal FQuotient3;
        protected decimal FQuotient4;

        /// <summary>
        /// Computed shares, reset to zero at the start of every CalculMontants.
        /// </summary>
        protected decimal fMt1;
        protected decimal fMt2;
        protected decimal fMt3;
        protected decimal fMt4;

        public decimal Quotient1
        {
            get { return FQuotient1; }
            set { FQuotient1 = value; }
        }

        public decimal Quotient2
        {
            get { return FQuotient2; }
            set { FQuotient2 = value; }
        }

        public decimal Quotient3
        {
            get { return FQuotient3; }
            set { FQuotient3 = value; }
        }

        public decimal Quotient4
        {
            get { return FQuotient4; }
            set { FQuotient4 = value; }
        }

        /// <summary>
        /// Sum of the shares from the last CalculMontants, so 0 before any call.
        /// </summary>
        public decimal getMontantTotal()
        {
            return fMt1 + fMt2 + fMt3 + fMt4;
        }
        
        /// <summary>
        /// Each quotient applies to what is left after the earlier shares, not to the starting
        /// amount. Example: forfait 100, ticket 20 and bourse 30 give 90; Quotient1 50 takes 45,
        /// leaving 45, and Quotient2 20 takes 9, leaving 36. Each share passes through
        /// RoundCurrency before it is subtracted.
        /// </summary>
        public void CalculMontants()
        {
            FSommeRestantDue = FMontantForfait + FConsommeTicket;

            // When QuotientBeforeDeductionBourse is set, the bourse is not deducted, so the
            // example above would start from 120.
            if(!FQuotientBeforeDeductionBourse)
            {
                FSommeRestantDue -= FSommeBourse;
            }

            fMt1 = 0.00M;
            fMt2 = 0.00M;
            fMt3 = 0.00M;
            fMt4 = 0.00M;

            // A share is taken only while something is still due, so a zero or negative start
            // leaves all four shares at 0.
            if (FSommeRestantDue > 0.00M && FQuotient1 > 0.00M)
            {
                fMt1 = MIVENIXCommon.MIVENIX_Common.RoundCurrency(FQuotient1 / 100M * FSommeRestantDue);
                FSommeRestantDue -= fMt1;
            }

            if (FSommeRestantDue > 0.00M && FQuotient2 > 0.00M)
            {
                fMt2 = MIVENIXCommon.MIVENIX_Common.RoundCurrency(FQuotient2 / 100M * FSommeRestantDue);
                FSommeRestantDue -= fMt2;
            }

            if (FSommeRestantDue > 0.00M && FQuotient3 > 0.00M)
            {
                fMt3 = MIVENIXCommon.MIVENIX_Common.RoundCurrency(FQuotient3 / 100M * FSommeRestantDue);
                FSommeRestantDue -= fMt3;
            }

            if (FSommeRestantDue > 0.00M && FQuotient4 > 0.00M)
            {
                fMt4 = MIVENIXCommon.MIVENIX_Common.RoundCurrency(FQuotient4 / 100M * FSommeRestantDue);
                FSommeRestantDue -= fMt4;
            }
        }
    }

    class ReductionBourses : QuotientBourseBase
    {
        private int     FReductionID;
        private decimal FReductionPourcent;
        private decimal FReductionMontant;
        private string  FDesignation;

        public int ReductionID
        {
            get { return FReductionID; }
            set { FReductionID = value; }
        }

        public decimal ReductionPourcent
        {
            get { return FReductionPourcent; }
            set { FReductionPourcent = value; }
        }

        public string Designation
        {
            get { return FDesignation; }
            set { FDesignation = value; }
        }

        public decimal GetMontant()
        {
            return FReductionMontant;
        }

        /// <summary>
        /// Takes one percentage of the due amount, computed from the same start as CalculMontants.
        /// With 80 due and 10 percent, FReductionMontant is 8 and SommeRestantDue becomes 72.
        /// </summary>
        public void CalculMontant()
        {
            FSommeRestantDue = FMontantForfait + FConsommeTicket;

            if (!FQuotientBeforeDeductionBourse)
            {
                FSommeRestantDue -= FSommeBourse;
            }
            

            FReductionMontant = 0.00M;

            if (FSommeRestantDue > 0.00M && FReductionPourcent > 0.00M)
            {
                FReductionMontant = MIVENIXCommon.MIVENIX_Common.RoundCurrency(FReductionPourcent / 100M * FSommeRestantDue);
                FSommeRestantDue -= FReductionMontant;
            }
        }
    }
}
