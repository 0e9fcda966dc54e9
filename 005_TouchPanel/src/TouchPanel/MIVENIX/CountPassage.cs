/*
 * Holds reader, service and counter passage counts plus a meal label. It converts them to and from
 * one comma-separated string in the order reader, service, counter, label.
 */
using System;

namespace MIVENIX
{
    public class CountPassage
    {
        public CountPassage()
        {
        }
        
        // compteurs : reader , service 
        public int countPassageOnReader = 0;
        public int countPassageOnService = 0;
        public int countPassageOnCompteur = -1;
        public object repasDes = "";

        

        /// <summary>
        /// Unreadable reader or service parts become 0. The counter stays -1 when there is no third
        /// part and becomes 0 when that part cannot be parsed. For example, "5,12" gives 5, 12, -1
        /// and an empty label.
        /// </summary>
        public static CountPassage countPassageFromString(string value)
        {
            string[] sA = value.Split(',');
            CountPassage retour = new CountPassage();
            try
            {
                retour.countPassageOnReader = int.Parse(sA[0]);
            }
            catch
            {
                retour.countPassageOnReader = 0;
            }
            try
            {
                retour.countPassageOnService = int.Parse(sA[1]);
            }
            catch
            {
                retour.countPassageOnService = 0;
            }
            if (sA.Length > 2)
            {
                try
                {
                    retour.countPassageOnCompteur = int.Parse(sA[2]);
                }
                catch
                {
                    retour.countPassageOnCompteur = 0;
                }
            }
            if (sA.Length > 3)
            {
                retour.repasDes = sA[3];
            }
            return retour;

        }

        public override string ToString()
        {
            // Always writes four parts, e.g. "5,12,-1," for an empty label, which
            // countPassageFromString reads back to the same values.
            return countPassageOnReader.ToString() + ',' + countPassageOnService.ToString() + ',' + countPassageOnCompteur.ToString() + ',' + repasDes;
        }
           
    }
}
