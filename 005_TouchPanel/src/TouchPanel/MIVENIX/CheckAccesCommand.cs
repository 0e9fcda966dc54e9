/*
 * Defines the numbered command set of the check-access exchange, plus two helpers that pack a
 * reader count and a service count into one comma-separated string and read it back. Parsing never
 * throws for a missing or non-numeric part; each unreadable part becomes 0.
 */
using System;
using QUAMERA;

namespace MIVENIX
{
    public class CheckAccesCommand
    {
        /// <summary>
        /// Only NO_COMMAND has an explicit value; the others follow in declaration order (ACK is 1,
        /// QUIT is 2, and so on). Inserting or reordering a member therefore renumbers every member
        /// after it.
        /// </summary>
        public enum Command : int {
            NO_COMMAND = 0,
            ACK,
            QUIT,
            CHECK_ACCES,
            CHECK_ACCES_RESULT,
            PHOTO,
            PHOTO_RESULT_NO_PHOTO,
            PHOTO_RESULT,
            LIST_INDIVIDU,
            LIST_INDIVIDU_WITH_HAVEPHOTO,
            LIST_INDIVIDU_RESULT,
            GET_CONFIG,
            GET_CONFIG_RESULT,
            GET_CONFIG_NO_RESULT,
            GET_TOUCHPANEL_CONFIG,
            GET_TOUCHPANEL_CONFIG_RESULT,
            GET_COUNT_PASSAGE,
            GET_COUNT_PASSAGE_RESULT,
            ASK_ACTION_TODO,
            ACTION_LOAD_ALL_PHOTO,
            ACTION_LOAD_INDIVIDU,
            ACTION_LOAD_MAJ,
            ACTION_GET_CONFIG,
            ACTION_RESTART,
            LOAD_MAJ,
            LOAD_MAJ_RESULT,
            MESSAGE,
            TEST_CONNEXION,
            SAVE_PASSAGE_DONE,
            SAVE_PASSAGE_DONE_NO_REPONSE,
            GET_INDIVIDU_INFOSSOLDE,
            SAVE_PRE_ENCAISSEMENT,
            NACK,
            GET_COUNT_PASSAGE_READER,
            GET_INDIVIDU_RESA_INFOS,
            SAVE_INDIVIDU_RESA ,
            SENDFILE,
            LOAD_FICHIER_BADGES,
            DELETE_NEXT_RESA,
            DELETE_NEXT_RESA_RESULT,
            LOAD_FICHIER_INDIVIDUS,
            DISPLAY_CHECK_ACCES_RESULT,
            STOP_SERVER,
            RELAYS_ALWAYS_OPEN,
            RELAYS_ALWAYS_CLOSE,
            RELAYS_ACTIVE ,
            ENROLLER_BADGE,
            GET_INDIVIDU_INFOS
        }

        public CheckAccesCommand()
        {
        }

        public static int [] countPassageReaderAndServiceFromString(string v_countStr)
        {
            // Each part is parsed in its own try block. So "3,x" gives {3, 0}, and "3" also gives
            // {3, 0} because reading the missing second part throws and is caught.
            string[] sA = v_countStr.Split(',');
            int [] iA = new int[2] ;
            try
            {
                iA[0] = int.Parse(sA[0]);
            }
            catch
            {
                iA[0] = 0;
            }
            try
            {
                iA[1] = int.Parse(sA[1]);
            }
            catch
            {
                iA[1] = 0;
            }
            return iA ;
        }

        public static string countPassageReaderAndServiceToString(int v_countreader, int v_countservice)
        {
            // Produces the form that countPassageReaderAndServiceFromString reads; for example 3
            // and 7 give "3,7".
            return v_countreader.ToString() + ',' + v_countservice ;
        }
        /// <summary>
        /// donne la chaine corespondant à l'énum de l'instruction
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static string GetCommandStr(Command cmd)
        {
            // Returns the member name rather than its number; for example CHECK_ACCES gives
            // "CHECK_ACCES".
            return cmd.ToString();
        }



    }
}
