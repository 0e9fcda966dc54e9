/*
 * Builds the text lines the server displays for a reader's access check result and for a recorded
 * passage.
 */
using System;
using MIVENIX;

namespace TouchPanel
{
    class DisplayMessageOnServeur
    {
        public static string formatMessageAccesToDisplay(Int32 lecteurID, MIVENIX.CheckAccesInfos ca)
        {
            // The reader id is bracketed and padded to five characters, so reader 7 gives "[7]  "
            // and the access details start in a fixed column; ids of four or more digits overflow
            // the width and push the details right.
            return ("[" + lecteurID.ToString() + "]").PadRight(5) + ca.ToStringFormat();

        }

        public static string formatPassageDoneToDisplay(Int32 lecteurID, MIVENIX.CheckAccesInfos ca, PassageInfos pi)
        {
            return " Lecteur  Passage enregistré : " + pi.count.ToString();
        }
    }
}
