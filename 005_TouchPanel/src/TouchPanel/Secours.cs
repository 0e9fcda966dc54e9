using System;
using System.Collections;
using System.Globalization;
using System.IO;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Mode secours : la liste des individus locale et les passages faits sans serveur.
    /// Les passages sont gardés dans un fichier jusqu'à leur export vers le serveur,
    /// au format des fichiers .sec que le serveur importe (SaveSecoursFile) :
    /// HH:mm-dd/MM-badge-serv=N ou HH:mm-dd/MM-individu-USERID-serv=N
    /// </summary>
    public class Secours
    {
        private ArrayList _passages = new ArrayList();
        private ListIndividuInfo _listIndividus;
        private object _lock = new object();

        public Secours()
        {
            load();
        }

        public ListIndividuInfo listIndividus
        {
            get { return _listIndividus; }
            set { _listIndividus = value; }
        }

        /// <summary>
        /// nombre de passages secours non exportés
        /// </summary>
        public int count
        {
            get
            {
                lock (_lock)
                {
                    return _passages.Count;
                }
            }
        }

        private static string passagesFileName
        {
            get { return QUAMERAFileNameFunctions.AddToApplicationPath("passagesSecours.txt"); }
        }

        #region individus et passages

        /// <summary>
        /// cherche l'individu de la demande dans la liste locale
        /// </summary>
        public IndivInfoBase findIndividu(SendCheckAccesInfo infos)
        {
            ListIndividuInfo list = _listIndividus;
            if (list == null)
            {
                return null;
            }
            if (infos.userId != 0)
            {
                return list.getIndividu(infos.userId);
            }
            if (infos.badge == null || infos.badge == "")
            {
                return null;
            }
            IndivInfoBase indiv = list.findIndividu(infos.badge);
            if (indiv == null)
            {
                indiv = list.findIndividuBybadgeLu(infos.badge);
            }
            if (indiv == null)
            {
                // la liste donne le numéro de badge : celui du badge lu, décodé comme le fait le serveur
                indiv = list.findIndividu(new Badge(infos.badge).num.ToString());
            }
            return indiv;
        }

        /// <summary>
        /// nombre de passages gardés le même jour pour le même individu (ou le même badge)
        /// </summary>
        public int countPassagesIndividu(PassageInfos p)
        {
            int n = 0;
            lock (_lock)
            {
                foreach (PassageInfos pk in _passages)
                {
                    if (pk.jourHeure.Date != p.jourHeure.Date)
                    {
                        continue;
                    }
                    if ((p.userID != 0 && pk.userID == p.userID) || (p.userID == 0 && pk.userID == 0 && pk.badge == p.badge))
                    {
                        n++;
                    }
                }
            }
            return n;
        }

        /// <summary>
        /// compte des passages gardés pour le jour (et le service) de la date
        /// </summary>
        public CountPassage countPassages(DateTime dateHeure, Service service)
        {
            CountPassage cp = new CountPassage();
            lock (_lock)
            {
                foreach (PassageInfos p in _passages)
                {
                    if (p.jourHeure.Date == dateHeure.Date)
                    {
                        cp.countPassageOnReader++;
                        if (p.service == service)
                        {
                            cp.countPassageOnService++;
                        }
                    }
                }
            }
            return cp;
        }

        /// <summary>
        /// garde un passage (en mémoire et dans le fichier)
        /// </summary>
        public void addPassage(PassageInfos p)
        {
            lock (_lock)
            {
                _passages.Add(p);
                using (StreamWriter sw = File.AppendText(passagesFileName))
                {
                    sw.WriteLine(toLine(p));
                }
            }
        }

        /// <summary>
        /// ligne du fichier .sec lue par SaveSecoursFile.fromLine sur le serveur
        /// </summary>
        public static string toLine(PassageInfos p)
        {
            string ident;
            if (p.userID != 0)
            {
                ident = p.userID.ToString() + "-USERID";
            }
            else
            {
                ident = p.badge;
            }
            return p.jourHeure.ToString("HH:mm-dd/MM", CultureInfo.InvariantCulture) + "-" + ident + "-serv=" + ((int)p.service).ToString();
        }

        public static PassageInfos fromLine(string line)
        {
            string[] elem = line.Split('-');
            PassageInfos p = new PassageInfos();
            p.jourHeure = DateTime.ParseExact(elem[0] + " " + elem[1], "HH:mm dd/MM", CultureInfo.InvariantCulture);
            p.isSecours = true;
            if (line.IndexOf("USERID") > 0)
            {
                p.userID = int.Parse(elem[2]);
            }
            else
            {
                p.badge = elem[2];
            }
            int iServ = line.IndexOf("serv=");
            if (iServ > 0)
            {
                p.service = (Service)int.Parse(line.Substring(iServ + 5));
            }
            return p;
        }
        #endregion

        #region fichier
        private void load()
        {
            lock (_lock)
            {
                _passages.Clear();
                if (!File.Exists(passagesFileName))
                {
                    return;
                }
                using (StreamReader sr = new StreamReader(passagesFileName))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        try
                        {
                            _passages.Add(fromLine(line));
                        }
                        catch
                        {
                            QUAMERAConsoleCE.addLine("Passage secours illisible : " + line);
                        }
                    }
                }
            }
        }

        private void save()
        {
            lock (_lock)
            {
                if (_passages.Count == 0)
                {
                    if (File.Exists(passagesFileName))
                    {
                        File.Delete(passagesFileName);
                    }
                    return;
                }
                using (StreamWriter sw = new StreamWriter(passagesFileName, false))
                {
                    foreach (PassageInfos p in _passages)
                    {
                        sw.WriteLine(toLine(p));
                    }
                }
            }
        }

        /// <summary>
        /// envoie les passages gardés au serveur dans un fichier .sec puis les oublie
        /// </summary>
        public void exportPassages(TouchPanelClientObject tc)
        {
            ArrayList exported;
            string filename = QUAMERAFileNameFunctions.AddToApplicationPath("secours_" + TouchPanelCongig.config.readerID.ToString()
                + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".sec");
            lock (_lock)
            {
                exported = new ArrayList(_passages);
                using (StreamWriter sw = new StreamWriter(filename, false))
                {
                    foreach (PassageInfos p in exported)
                    {
                        sw.WriteLine(toLine(p));
                    }
                }
            }
            try
            {
                tc.sendFileToServeur(filename);
                lock (_lock)
                {
                    foreach (PassageInfos p in exported)
                    {
                        _passages.Remove(p);
                    }
                    save();
                }
                QUAMERAConsoleCE.addLine(exported.Count.ToString() + " passages secours envoyés au serveur");
            }
            catch (Exception ex)
            {
                QUAMERAConsoleCE.addLine("Erreur export des passages secours : " + ex.Message);
                MessageForm.Show("Les passages secours n'ont pas pu être envoyés au serveur : " + ex.Message);
            }
            finally
            {
                try
                {
                    File.Delete(filename);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// rien n'est gardé ouvert : chaque passage est écrit dans le fichier dès qu'il est gardé
        /// </summary>
        public void close()
        {
        }
        #endregion
    }
}
