/*
 * Distributes bourses and aids across the forfait, ticket and frais balances. The caller fills the
 * public fields, calls VentilerBourses and/or ventilerAides, then reads the VentilOn and Aides
 * amounts, the excess fields and the getters that combine them. VentilerBourses leaves the
 * balances as given and reports what to add through the getNewSolde methods. ventilerAides adds
 * its amounts straight into SoldeForfait and Soldeticket.
 */
using System;

namespace MIVENIX
{
    class Ventilation
    {
        /// <summary>
        /// Working pool of bourse still to spread, shared by VentilerBourses and GetVentilation and
        /// set back to 0 before VentilerBourses credits its remainder.
        /// </summary>
        private decimal ResteBourseDeduit;

        public decimal BourseADeduire;
        public decimal BourseAPayer;
        public decimal TotalAides;
        public decimal TotalAidesTicketRepas;

        public decimal DejaPayer;  //valeur absolue
        public decimal DejaDeduit; //valeur absolue

        /// <summary>
        /// Ceilings on total deduction, including DejaDeduit; DeductionLimit is tried first, and
        /// DeductionForced only when the limit leaves no room.
        /// </summary>
        public decimal DeductionLimit;
        public decimal DeductionForced;
        public bool PayerExcedant;
        public bool PayerFrais;

        public decimal SoldeForfait;
        public decimal Soldeticket;
        public decimal SoldeFrais;

        public bool ForfaitActif;
        public bool TicketActif;
        public bool FraisActif;

        public decimal VentilOnForfait; //valeur absolue
        public decimal VentilOnTicket;  //valeur absolue
        public decimal VentilOnFrais;   //valeur absolue

        public decimal ExcedentPayable;
        public decimal ExcedentAides;

        public decimal AidesOnForfait;
        public decimal AidesOnTicket;

        /// <summary>
        /// Amount still to pay: the bourse to pay plus the payable excess.
        /// </summary>
        public decimal ResteAPayer
        {
            get { return getResteAPayer(); }
        }

        public decimal TotalPayer
        {
            get { return getTotalPayer(); }
        }

        //ResteAPayer
        private decimal getResteAPayer()
        {
            return BourseAPayer + ExcedentPayable;
        }

        //TotalPayer
        private decimal getTotalPayer()
        {
            return getResteAPayer() + DejaPayer;
        }

        //SoldeForfait nouveau 
        public decimal getNewSoldeForfait()
        {
            return SoldeForfait + VentilOnForfait;
        }

        //SoldeTicket nouveau
        public decimal getnewSoldeTicket()
        {
            return Soldeticket + VentilOnTicket;
        }

        //SoldeFrais nouveau
        public decimal getnewSoldeFrais()
        {
            return SoldeFrais + VentilOnFrais;
        }


        //TotalBourse
        public decimal GetTotalBourse()
        {
            return BourseADeduire + BourseAPayer;
        }

        //TotalDeduit
        public decimal TotalDeduit()
        {
            return VentilOnForfait + VentilOnTicket + VentilOnFrais;
        }

        //Ventilation
        private decimal GetVentilation(decimal SoldeIn)
        {
            // Only a negative balance takes bourse: the share is the smaller of its absolute value
            // and the pool, and the pool shrinks by that share. Example: a balance of -50 with 30
            // in the pool gives 30 and empties the pool; -20 gives 20 and leaves 10. A zero or
            // positive balance takes nothing.
            decimal t_reduction = 0.00M;

            //Pour le creditiel
            if (SoldeIn < 0.00M)
            {
                if (Math.Abs(SoldeIn) > ResteBourseDeduit)
                {
                    t_reduction = ResteBourseDeduit;
                }
                else
                {
                    t_reduction = Math.Abs(SoldeIn);
                }

                decimal t_ventilOn = t_reduction;
                ResteBourseDeduit -= t_reduction;

                return t_ventilOn;
            }

            return 0.00M;
        }

        /*Ventilation des bourses*/
        public void VentilerBourses()
        {
            decimal t_payeonforfait = 0.00M;
            decimal t_toPay = 0.00M;

            // Caps the deductible pool at the remaining room and sets the part above it aside in
            // t_payeonforfait. Example: limit 100, already deducted 70, bourse 50 give room 30, a
            // pool of 30 and 20 set aside.
            if (DeductionLimit - DejaDeduit > 0.00M)
            {
                if (BourseADeduire > Math.Abs(DeductionLimit - DejaDeduit))
                {
                    t_payeonforfait = BourseADeduire - (DeductionLimit - DejaDeduit);
                    ResteBourseDeduit = (DeductionLimit - DejaDeduit);
                }
                else
                {
                    ResteBourseDeduit = BourseADeduire;
                }
            }
            else if (DeductionForced - DejaDeduit > 0.00M)
            {
                if (BourseADeduire > Math.Abs(DeductionForced - DejaDeduit))
                {
                    t_payeonforfait = BourseADeduire - (DeductionForced - DejaDeduit);
                    ResteBourseDeduit = DeductionForced - DejaDeduit;
                }
                else
                {
                    ResteBourseDeduit = BourseADeduire;
                }
            }
            else
            {
                ResteBourseDeduit = BourseADeduire;
            }

            // With nothing active, the ticket is treated as active so the bourse still has a
            // target.
            if (!TicketActif && !ForfaitActif && !FraisActif)
            {
                TicketActif = true;
            }
             
            // Balances are filled in the order forfait, ticket, then frais; frais is skipped when
            // PayerFrais is set.
            if (ResteBourseDeduit > 0.00M && ForfaitActif)
            {
                VentilOnForfait = GetVentilation(SoldeForfait);
            }

            if (ResteBourseDeduit > 0.00M && TicketActif)
            {
                VentilOnTicket = GetVentilation(Soldeticket);
            }

            if (ResteBourseDeduit > 0.00M && FraisActif &&  !PayerFrais)
            {
                VentilOnFrais = GetVentilation(SoldeFrais);
            }

            /*Alimentation*/
            if(!PayerExcedant)
            {
                // Without PayerExcedant, the unspent pool and the set-aside part both become
                // t_toPay and are credited below.
                t_toPay = ResteBourseDeduit + t_payeonforfait;//Monant à payer
            }
            else
            {
                // With PayerExcedant and forced room, only what fits under DeductionForced, after
                // what was already spread, is credited; the rest becomes payable excess. Example:
                // forced 100, already deducted 0, spread 60 and a pool of 50 give 40 credited and
                // 10 excess.
                if(DeductionForced - DejaDeduit > 0.00M && PayerExcedant && ResteBourseDeduit > 0.00M)
                {
                    if(ResteBourseDeduit > DeductionForced - DejaDeduit - TotalDeduit())//Il y à un excèdent
                    {
                        t_toPay = Math.Max(0.00M, DeductionForced - DejaDeduit - TotalDeduit());
                        ExcedentPayable = ResteBourseDeduit - t_toPay;
                    }
                    else//il n'y pas d'excédent
                    {
                        t_toPay = ResteBourseDeduit;
                    }
                }
                else
                {
                    ExcedentPayable = ResteBourseDeduit;
                }

                // On this path, the part set aside by the cap is always added to the payable
                // excess.
                ExcedentPayable  += t_payeonforfait;
            } 

            ResteBourseDeduit = 0.00M;

            // The credit goes to the ticket first, then to the forfait; with neither active, it is
            // added to the payable excess.
            if (t_toPay > 0.00M)
            {
                if(TicketActif)
                {
                    VentilOnTicket  += t_toPay;
                    t_toPay = 0.00M;
                }
                else if (ForfaitActif)
                {
                    VentilOnForfait += t_toPay;
                    t_toPay = 0.00M;
                }
                else
                {
                    ExcedentPayable += t_toPay;
                }
            }
        }

        /// <summary>
        /// Aids go to the forfait first: with the ticket also active they only cover a negative
        /// forfait balance, otherwise all of them go there. Example: forfait -30 and aids 50 put 30
        /// on the forfait and 20 on the ticket. The remainder plus TotalAidesTicketRepas then go to
        /// the ticket; with no active ticket, the remainder stays in ExcedentAides.
        /// </summary>
        public void ventilerAides()
        {
            decimal t_payeonforfait = 0.00M;
            ExcedentAides = TotalAides;

            if (ExcedentAides > 0.00M && ForfaitActif)
            {
               if(TicketActif)
               {
                   if(SoldeForfait < 0.00M)
                   {
                       if(Math.Abs(SoldeForfait) > TotalAides)
                       {
                           t_payeonforfait = ExcedentAides;
                       }
                       else
                       {
                           t_payeonforfait = Math.Abs(SoldeForfait);
                       }
                   }
               }
               else
               {
                   t_payeonforfait = ExcedentAides;
               } 

               AidesOnForfait = t_payeonforfait;
               ExcedentAides    -= t_payeonforfait;
               SoldeForfait     += AidesOnForfait;
            }

            if ((ExcedentAides > 0.00M || TotalAidesTicketRepas > 0.00M) && TicketActif)
            {
                AidesOnTicket = ExcedentAides + TotalAidesTicketRepas;
                ExcedentAides = 0.00M;
                Soldeticket     += AidesOnTicket;
            }
            
        }
    }
}
