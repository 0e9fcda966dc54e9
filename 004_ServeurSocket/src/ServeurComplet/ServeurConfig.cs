using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

using MIVENIX;
using QUAMERA;




namespace TouchPanel
{
    // cette class permet de charger les params / du fichier de configuration pour le serveur ServeurCheckAcces
    // new 22/03/2021 le meme format que le fichier d'affiche TOUCHPANEL  
    public class ServeurConfig
    {
        /// <summary>
        /// Shared instance, replaced by createFromXMLFile. XmlSerializer stores only public fields
        /// and public read/write properties. The get... methods, the cached _readersInt and private
        /// fields without a property never reach config.xml.
        /// </summary>
        public static ServeurConfig config;  // est public pour etre accessible dans les containers EDI

        // new 03/01/2022 parametres donnant accès au serveur d'event pour un serveur en remote
        private bool _manageTCP = true; // pour désactiver  le serveur lapin TCP QUAMERA
        private bool _manageMorphoWave = false; // pour démarrer le serveur de correspondance entre les messages morphoWave et le protocole QUAMERA
        private int _MorphoTCPPort = 11005; 

        // cette variable contient la list des reader connectés en serialport
        // est sauvegardée sous la forme :  4,5,20
        private string _serialReaderComNumberList = "";

        // cette variable contient la list des compteurs connectés en serialport
        // utilisé pour cté démarrage un controler compteur pur 
        private string _serialCompteurComNumberList = "";

        // cette variable contient la liaison entre les compteurs et les readers
        // est sauvegardée sous la forme :  4+5,1+20
        private string _compteursReaders = "";
        
        // pour démarrer un compteur virtuel si necessaire
        private bool _compteurVirtuel;
        
        private List<CompteurComReaders> compteursList = new List<CompteurComReaders>();

        // nouvelle technique qui remplace les info ci-dessus ...
        // permet de gérer les compteurs que ce soit sur com ou sur TCPCOM ou compteurMesure
        private bool _useCompteurConfigNew; // par défaut=false
        private CompteurConfigList _compteursConfigList = new CompteurConfigList();

        // cette variable contient la list des reader connectés en RS485
        // est stockée uniquement pour la programmation
        // utiliser getlecteursIDInCount pour la valeur en int
        private string _lecteursIDInCount; // stogké sous forme int+int+Int
        private List<int> _readersInt = null;

        private QUAMERA.QUAMERAConsole.LogLevel _loglevel = QUAMERA.QUAMERAConsole.LogLevel.infoUser;
        public String helpLoglevel = "infoUser,infoAdmin,debug1,debug2,alwaysDisplayed";

        private bool _debugMode;
        private int _debugWaitCheckAcces_ms;
        
        private string _restartAutoTime = "";

        // new 18/05/2021 port TCP pour les dialogues serveur/Client
        private int _serverPort = 4555;

//// new 03/03/2022 pour recopier dans une table de numération l'état d'un lecteur dans une autre table de numération
        private string _IPAfficheurDupliquer = "";
        private int _IDLecteurADupliquer = 0;

//// new 24/04/2022 délai au démarrage du serveur
        private int _StartdelaySec = 0;

        // active ou non les vérifications de la table des actions
        private bool _checkActions = false;
        // active ou non le redemarrage automatique
        private bool _restartServerActivated = false;


        // retourne la date du prochain redémarrage
        public DateTime getRestartAutoTime()
        {
            // Yields today's date at the stored hour and minute. DateTime.Parse throws
            // FormatException when the stored text is not a time.
            return DateTime.Parse(_restartAutoTime);
        }

        // sauvegarde la date du prochain redémarrage automatique
        public void setRestartAutoTime(DateTime value)
        {
            // Only hours and minutes are kept, e.g. 14:30, so the date part is lost.
            _restartAutoTime = value.ToString("HH:mm");
        }

        public bool manageTCP
        {
            get { return _manageTCP; }
            set { _manageTCP = value; }
        }

        // retourne le tableau contenant des ints qui contient la liste des readers connectés sur port com
        // ATTENTION : le format de la chaine est int,int,int ; en cas d'erreur => renvoi un tableau vide 
        // 2,69,15
        public int[] getSerialReadersComNumbers()
        {
            // All or nothing: "4,5,20" gives [4,5,20], but a single zero or non-numeric entry, or
            // an empty list, returns an empty array. Int32.Parse accepts spaces around each
            // number.
            try
            {
                string[] numbers = _serialReaderComNumberList.Split(','); // sépare les nombres string
                int[] res = new int[(numbers.Length)];
                int number = 0;
                for (int i = 0; i < numbers.Length; i++)
                {
                    number = Int32.Parse(numbers[i]);
                    if (number == 0) // ne charge pas le tableau en cas d'erreur
                        return new int[0];
                    res[i] = number;
                }
                return res; // si pas d'erreur constuite le tabeau de int 
            }
            catch
            {
                return new int[0];
            }
        }

        public bool manageMorphoWave
        {
            get { return _manageMorphoWave; }
            set { _manageMorphoWave = value; }
        }
        public int MorphoTCPPort
        {
            get { return _MorphoTCPPort; }
            set { _MorphoTCPPort = value; }
        }

        public bool compteurVirtuel
        {
            get { return _compteurVirtuel; }
            set { _compteurVirtuel = value; }
        }

        public string serialReaderComNumberList
        {
            // get et set vers la variable  _serialReaderComNumberList
            set { _serialReaderComNumberList = value; }
            get { return _serialReaderComNumberList; }
        }

        // retourne le tableau contenant des ints qui contient la liste des compteurs connectés sur port com
        // ATTENTION : le format de la chaine est int,int,int ; en cas d'erreur => renvoi un tableau vide 
        // 2,69,15
        public int[] getSerialCompteurComNumberList()
        {
            // Same all-or-nothing parsing as getSerialReadersComNumbers, applied to the counter
            // com list.
            try
            {
                string[] numbers = _serialCompteurComNumberList.Split(','); // sépare les nombres string
                int[] res = new int[(numbers.Length)];
                int number = 0;
                for (int i = 0; i < numbers.Length; i++)
                {
                    number = Int32.Parse(numbers[i]);
                    if (number == 0) // ne charge pas le tableau en cas d'erreur
                        return new int[0];
                    res[i] = number;
                }
                return res; // si pas d'erreur constuite le tabeau de int 
            }
            catch
            {
                return new int[0];
            }
        }

        public string serialCompteurComNumberList
        {
            // get et set vers la variable  _serialCompteurComNumberList
            set { _serialCompteurComNumberList = value; }
            get { return _serialCompteurComNumberList; }
        }

        public string compteursReaders
        {
            set { _compteursReaders = value; }
            get { return _compteursReaders; }
        }

        // renvoi la liste des compteurs configurés
        public List<CompteurComReaders> getCompteursList()
        {
            List<CompteurComReaders> list = new List<CompteurComReaders>();
            // With no counter com list configured, no counter is returned, whatever
            // compteursReaders holds.
            if ((_serialCompteurComNumberList == null) || (_serialCompteurComNumberList.Length == 0))
                return list;
            // chargement de la liste
            string[] serialsCom = _serialCompteurComNumberList.Split(','); // sépare les nombres string
            // Entries are paired with the com list by position. For example, com "4,5" with
            // "1+2,20" gives com 4 → readers [1,2] and com 5 → readers [20].
            string[] readersOfSerial = _compteursReaders.Split(','); // sépare les nombres string

            int number = 0;
            for (int i = 0; i < serialsCom.Length; i++)
            {
                try
                {
                    number = Int32.Parse(serialsCom[i]);
                    // Unlike getSerialReadersComNumbers, a zero or non-numeric com entry is
                    // skipped on its own and the others still load. The pairing by index i is
                    // unchanged.
                    if (number != 0) // refuse un nb com != 0
                    {
                        CompteurComReaders compteurCom = new CompteurComReaders();
                        compteurCom.com = number;
                        // chargement des numéros des lecteurs associés à ce compteur
                        if (readersOfSerial.Length > i)
                        {
                            string[] readersOfCompteur = readersOfSerial[i].Split('+'); // sépare les nombres string
                            List<int> readersIList = new List<int>();
                            int iread = 0;
                            for (int iles = 0; iles < readersOfCompteur.Length; iles++)
                            {
                                try
                                {
                                    iread = Int32.Parse(readersOfCompteur[iles]);
                                    if (iread != 0)
                                        readersIList.Add(iread);
                                }
                                catch
                                {

                                }
                            }
                            // readers stays null when the counter has no matching entry or none of
                            // its numbers is a valid non-zero int, so users of readers must allow
                            // for null.
                            if (readersIList.Count > 0)
                            {
                                compteurCom.readers = new int[readersIList.Count];
                                for (int ir = 0; ir < readersIList.Count; ir++)
                                    compteurCom.readers[ir] = readersIList[ir];
                            }
                        }
                        list.Add(compteurCom);
                    }
                }
                catch
                {
                };

            }
            return list;
        }

        public bool useCompteurConfigNew
        {
            set { _useCompteurConfigNew = value; }
            get { return _useCompteurConfigNew; }
        }

        public CompteurConfigList compteursConfigList
        {
            set { _compteursConfigList = value; }
            get { return _compteursConfigList; }
        }

        public string lecteursIDInCount
        {
            set { _lecteursIDInCount = value; }
            get { return _lecteursIDInCount; }
        }

        public List<int> getlecteursIDInCount()
        {
            // Parsed once on the first call and cached. Assigning lecteursIDInCount afterwards
            // does not refresh the list. The format is "1+20+3", and zero or non-numeric items are
            // dropped.
            if (_readersInt == null)
            {
                _readersInt = new List<int>();
                if ((_lecteursIDInCount != null) && (_lecteursIDInCount != ""))
                {
                    string[] readersStr = _lecteursIDInCount.Split('+'); // sépare les nombres string
                    int number = 0;
                    for (int i = 0; i < readersStr.Length; i++)
                    {
                        try
                        {
                            number = Int32.Parse(readersStr[i]);
                            if (number != 0)
                                _readersInt.Add(number);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return _readersInt;
        }
        
        public QUAMERAConsole.LogLevel loglevel
        {
            set { _loglevel = value; }
            get
            {
                return _loglevel;
            }
        }

        public bool debugMode
        {
            set { _debugMode = value; }
            get { return _debugMode; }
        }

        public int debugWaitCheckAcces_ms
        {
            set { _debugWaitCheckAcces_ms = value; }
            get { return _debugWaitCheckAcces_ms; }
        }

        public string restartAutoTimeStr
        {
            set { _restartAutoTime = value; }
            get { return _restartAutoTime; }
        }

        public int serverPort
        {
            set { _serverPort = value; }
            get { return _serverPort; }
        }

        public string IPAfficheurDupliquer
        {
            set { _IPAfficheurDupliquer = value; }
            get { return _IPAfficheurDupliquer; }
        }

        public int IDLecteurADupliquer
        {
            set { _IDLecteurADupliquer = value; }
            get { return _IDLecteurADupliquer; }
        }

        public int StartdelaySec
        {
            set { _StartdelaySec = value; }
            get { return _StartdelaySec; }
        }
        // traitements des tasks
        public bool checkActions
        {
            set { _checkActions = value; }
            get { return _checkActions; }
        }
        // traitements des tasks
        public bool restartServerActivated
        {
            set { _restartServerActivated = value; }
            get { return _restartServerActivated; }
        }
        ////////////////////////////////////////
        // méthodes de classe
        ////////////////////////////////////////

        /// attribut pour le chargement du fichier de conguration par defaut 
        static private string _XMLFileName = "";


        static public string XMLFileName
        {
            set { _XMLFileName = value; }
            get { return _XMLFileName; }
        }

        // charge le XML depuis le fichier config.XML
        static public void createFromXMLFile(bool createFileIfNotExists)
        {
            // Defaults are installed first. A missing file leaves the defaults in place, and so
            // does a failed Deserialize, because config is reassigned only on success.
            config = new ServeurConfig();

            string XMLFile = "";
            if ((XMLFile == null) || (XMLFile == ""))
                XMLFile = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");

            // 06/02/2021
            if (!File.Exists(XMLFile))
                XMLFile = "config.xml";

            // sauvegarde du ficher utilise pour pouvoir avoir un lien sur le fichier à sauvegarder
            _XMLFileName = XMLFile;

            // If the file is absent from the application folder, "config.xml" relative to the
            // current directory is tried instead. _XMLFileName keeps whichever path was chosen, so
            // saveToXMLFile writes back to it.
            if (File.Exists(XMLFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ServeurConfig));
                FileStream fs = new FileStream(XMLFile, FileMode.Open);
                if (fs != null)
                {
                    try
                    {
                        // Create an XmlReader
                        XmlTextReader reader = new XmlTextReader(fs);
                        // Prohibit makes the reader throw XmlException on any DTD. That exception,
                        // like any Deserialize error, reaches the caller after finally closes the
                        // file.
                        reader.DtdProcessing = DtdProcessing.Prohibit;
                        config = (ServeurConfig)serializer.Deserialize(reader);
                        // SocketsParam.serverPort is pushed from the file only here. When no file
                        // is loaded it keeps its own value.
                        QUAMERAConsole.WriteLine("Fichier de configuration chargé " + XMLFile, QUAMERAConsole.LogLevel.infoAdmin);
                        // new 18/05/2021 changement port TCP
                        MIVENIX.SocketsParam.serverPort = config.serverPort;

                    }
                    finally
                    {
                        fs.Close();
                    }
                }
            }
            else
                QUAMERAConsole.WriteLine("Le fichier de configuration " + XMLFile + " n'existe pas ");
        }

        // sauvegarde le XML dans le fichier config.XML
        static public void saveToXMLFile()
        {
            // The backup is taken before StreamWriter truncates the file. Its false result is
            // ignored, so a failed backup does not prevent the save.
            save_a_copy_of_XMLFile();
            string XMLFile = _XMLFileName;
            if ((XMLFile == null) || (XMLFile == ""))
                XMLFile = Directory.GetCurrentDirectory() + @"\config.xml"; // 0.5.6

            // sauvegarde du ficher utilise pour pouvoir avoir un lien sur le fichier à sauvegarder
            _XMLFileName = XMLFile;

            XmlSerializer serializer = new XmlSerializer(typeof(ServeurConfig));

            // Errors opening or writing the file are not caught here and reach the caller.
            TextWriter writer = new StreamWriter(XMLFile);
            // erreur si fichier absent ==> catch dans la procedure appelante
            serializer.Serialize(writer, config);
            writer.Close();
        }

        static public bool save_a_copy_of_XMLFile()
        {
            try
            {
                // When the file does not exist nothing is copied, and the result is still true.
                if (File.Exists(XMLFileName))
                {
                    String saveFolder = Path.GetDirectoryName(XMLFileName) + @"\save.config";

                    if (!Directory.Exists(saveFolder))
                        Directory.CreateDirectory(saveFolder);
                    // The copy is named config.<dd.MM.yy_HH.mm>.xml, in a save.config folder next
                    // to the file. A second save within the same minute makes File.Copy throw
                    // because the target exists, and the method returns false.
                    File.Copy(XMLFileName,
                        saveFolder + @"\config." + DateTime.Now.ToString("dd.MM.yy_HH.mm") + ".xml");
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        // retoune une chaine descriptive de la console.
        public override string ToString()
        {
            string res = "-----  Configuration -------";
            res += Environment.NewLine + "- Niveau du log = " + loglevel.ToString();
            if (getSerialReadersComNumbers().Length != 0)
                res += Environment.NewLine + "- Client gérés sur port com : " + serialReaderComNumberList;
            if (getSerialCompteurComNumberList().Length != 0)
                res += Environment.NewLine + "- Compteurs gérés sur port com : " + serialCompteurComNumberList;
            
            if (debugMode)
                res += " - Mode debug, Attente checkAcces (ms) " + _debugWaitCheckAcces_ms;

            if (_restartAutoTime != "")
                res += Environment.NewLine + "- Redémarrage auto du serveur à  : " + _restartAutoTime;

            return res;
        }


        /// <summary>
        /// One legacy counter: the com port it is attached to and the reader numbers that feed it.
        /// readers may be null.
        /// </summary>
        public class CompteurComReaders
        {
            public int com;
            public int[] readers;
        }

    }
}
