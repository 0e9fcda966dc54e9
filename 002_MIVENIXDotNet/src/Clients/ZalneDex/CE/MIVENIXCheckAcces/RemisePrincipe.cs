/*
 * Computes a percentage discount on forfait plus ticket minus bourse.
 */
using System;

namespace MIVENIX
{
    class RemisePrincipe
    {
        private decimal FSommeBourse;
        private decimal FConsommeTicket;
        private decimal FMontantForfait;

        private int     FTauxRemise;
        private decimal FSommeRestantDue;
        private bool    FPayer;

        public decimal SommeBourse
        {
            set
            {
                this.FSommeBourse = value;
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

        public int TauxRemise
        {
            get { return FTauxRemise; }
            set { FTauxRemise = value; }
        }

        public Boolean Payer
        {
            get { return FPayer; }
            set { FPayer = value; }
        }

        /// <summary>
        /// Recomputes the due amount on every call, always deducting the bourse, and returns
        /// TauxRemise percent of it without rounding, or 0 when nothing is due. Example: forfait
        /// 100, ticket 20, bourse 30 and a rate of 10 give 9.
        /// </summary>
        public decimal getRemise()
        {
            FSommeRestantDue = FMontantForfait + FConsommeTicket - FSommeBourse;

            return FSommeRestantDue > 0.00M ? ((decimal)FTauxRemise / 100M * FSommeRestantDue) : 0.00M;
        }
    }
}
