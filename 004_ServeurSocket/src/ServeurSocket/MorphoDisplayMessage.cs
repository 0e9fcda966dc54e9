/*
 * Turns an access-check result into three display lines: the result text, the badge type or name,
 * and an optional division and balance line.
 */
using System;

using MIVENIX;

namespace MorphoQUAMERA
{
    class MorphoDisplayMessage
    {
        public static String[] formatMessage(CheckAccesInfos ca)
        {
            String[] lines = new String[3];
            lines[0] = codeAccesStr.toString(ca.codeRetour);
            lines[1] = ca.GetBadgeTypeDisplay_Or_Nomprenom(false);
            if(ca.individu != null && ca.individu.divisionDes.Length > 1)
                lines[2] = ca.individu.divisionDes + "  ";
            // If lines[2] is still null, string concatenation treats it as empty, so the line
            // holds only the balance.
            if (ca.displaySolde)
                lines[2] += "Solde: " + String.Format("{0:0.00}", ca.soldeService) + "E";
            
            return lines;
        }
    }
}
