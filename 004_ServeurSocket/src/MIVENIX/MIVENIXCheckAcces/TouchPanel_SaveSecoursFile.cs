/*
 * Imports a file of fallback passages sent by a touch panel. Each usable line is parsed into a
 * PassageInfos tagged with the given reader. The line is then rejected if PASSAGE_SECOURS already
 * holds the same time and identifier. Otherwise it is run through the access check at the time
 * written in the line, with access forced, and the outcome is logged to the console. Errors on one
 * line are logged and never stop the import of the following lines.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using MIVENIX;
using QUAMERA;

namespace TouchPanel
{
    // classe permettant de sauver un fichier de passages secours qui vient du TouchPanel

    public class SaveSecoursFile : MIVENIX.DataConnectedMIVENIX
    {
        /// <summary>
        /// Built in the constructor on the same data connection as the base class; savePassage runs
        /// every access check through it.
        /// </summary>
        private MIVENIX.CheckAccesModule caMod;

        public SaveSecoursFile(MIVENIX.DataConnectionMIVENIX v_dataConnection)
            : base(v_dataConnection)
        {
            caMod = new MIVENIX.CheckAccesModule(getDataConnection());
        }

        /// <summary>
        /// Matches ".sec" anywhere after the first character, not only as an extension: "a.sec" and
        /// "a.second.txt" are accepted, while a bare ".sec" gives index 0 and is rejected.
        /// </summary>
        public static bool isSecoursFile(string filename)
        {
            return filename.IndexOf(".sec") > 0;
        }

        public void savePassagesSecoursToDataBase(string filename, Int32 readerID) // filename : fichier à importer
        {
            List<string> l = QUAMERAFileFunctions.loadFromFile(filename);

            foreach (string s in l)
            {
                try
                {
                    // Only lines with ':' in third position, as in an "HH:mm" start, are treated
                    // as passages; any other line is skipped without being logged.
                    if (s.Length < 3 || s[2] != ':')
                        continue;

                    // A bad date, a missing field or a non-numeric user id throws here and lands
                    // in the catch below, so only that line is lost.
                    PassageInfos pi = fromLine(s);
                    pi.readerID = readerID;
                    savePassage(pi, s);
                    passageSecoursOK(pi, s);

                }
                catch (Exception e)
                {
                    passageSecoursErreur(s, e.Message);
                }
            }
        }


        private void savePassage(PassageInfos p, string line)
        {
            // ne pas utiliser la classe MIVENIXCheckAcces.CheckAccesModule qui ne gére pas les passages de secours

            MIVENIX.SendCheckAccesInfo sendCheckAccesInfo = new SendCheckAccesInfo(p);

            sendCheckAccesInfo.forceAccessAllowed = true; // force un passage secours avec un faux moyen d'identification          

            try
            {
                // The duplicate test runs before the access check so that re-importing the same
                // file records nothing twice; its plain Exception is caught below and logged with
                // its message.
                checkPassageAlreadyExists(p); // lance exeption s'il existe deja

                // Passing the passage time makes the check judge the line as of when it happened
                // on the panel, not as of the import.
                MIVENIX.CheckAccesInfos ca = caMod.checkAcces(sendCheckAccesInfo, p.jourHeure); // prend l'heure du fichier

                if (ca.codeRetour != MIVENIX.codeAcces.Passage_Autorise)
                {
                    passageSecoursErreur(p, line, ca.codeRetour);
                }
                else
                {
                    passageSecoursOK(p, line);
                }



            }
            catch (MIVENIX.AccesException e)
            {
                passageSecoursErreur(p, line, e.Code);
            }
            catch (Exception e)
            {
                passageSecoursErreur(p, line, e.Message);
            }
        }

        private void checkPassageAlreadyExists(PassageInfos p)
        {
            // Duplicates are matched on time plus the raw identifier field, which holds the badge
            // or the user id alike.
            if (getDataConnection().SelectInt("select count(*) as N from PASSAGE_SECOURS p where jourHeurePassage = " + QUAMERAFirebird.ToSQLJourHeure(p.jourHeure) + " and p.ident = " + DMISQLFormat.toSQL(p.ident)) > 0)
                throw new Exception("Le passage secours a déjà été enregistré");

        }

        private void passageSecoursErreur(PassageInfos p, string line, string erreur)
        {
            QUAMERAConsole.WriteLine("Passage secours erreur : " + erreur + " : " + line);
        }

        private void passageSecoursErreur(PassageInfos p, string line, codeAcces code)
        {
            QUAMERAConsole.WriteLine("Passage secours erreur : " + code.ToString() + " : " + line);
        }

        private void passageSecoursOK(PassageInfos p, string line)
        {
            QUAMERAConsole.WriteLine("Passage secours : " + line);
        }

        private void passageSecoursErreur(string line, string erreur)
        {
            QUAMERAConsole.WriteLine("Passage secours erreur : " + erreur + " : " + line);
        }

        private PassageInfos fromLine(string line)
        {
            // For example, "08:15-03/04-4711" splits into "08:15", "03/04" and "4711", giving
            // 08:15 on the 3rd of April; there is no year field, and the identifier is "4711".
            string[] elem = line.Split(new char[] { '-' });

            PassageInfos pi = new PassageInfos();

            pi.jourHeure = DateTime.ParseExact(elem[0] + " " + elem[1], "HH:mm dd/MM", System.Globalization.CultureInfo.InvariantCulture);

            pi.isSecours = true;
            pi.ident = elem[2];

            // The text "USERID" anywhere in the line makes the third field an integer user id;
            // otherwise that field is stored as a badge, and ident keeps it in both cases.
            if (line.Contains("USERID"))
                pi.userID = int.Parse(elem[2]);
            else
                pi.badge = elem[2];

            // "serv=4" is tested before "serv=3", and a line with neither marker falls back to the
            // restauration service.
            if (line.Contains("serv=4"))
                pi.service = Service.C_Reservation;
            else
                if (line.Contains("serv=3"))
                    pi.service = Service.C_Acces;
                else
                    pi.service = Service.C_Restauration;

            return pi;
        }
    }
}
