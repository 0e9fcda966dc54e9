/*
 * Holds the settings of one touch-panel badge terminal in one shared instance, reached through the
 * static config property. It moves those settings between four stores: an XML file (loadFromFile
 * and the saveToFile family), database rows (loadFromBase and saveToBase), a versioned binary
 * stream (Serialize and Deserialize), and a key/value complement string carried inside that
 * stream. MAJFromServeur merges a configuration received from the server into the local one and
 * reports whether the service, sites or badge-check settings changed. getbadgeReaders builds
 * reader objects from the COM-port settings, and the isBadge methods match a read badge against
 * the semicolon-separated special badge lists. Code that reads config before loadFromFile gets a
 * default instance, which loadFromFile later replaces.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;

using QUAMERA;
using System.Data;

namespace MIVENIX
{
    public class TouchPanelCongig : QUAMERA.SerializableQUAMERA
    {
        #region champs statics
        /// <summary>
        /// Backing store of the shared instance. The config getter creates it lazily. loadFromFile
        /// sets it to null before deserializing and then replaces it, so a failed load leaves it
        /// null until the getter builds a default one.
        /// </summary>
        static TouchPanelCongig _config = null;
        /// <summary>
        /// Set by the hosting process. getComplement reads it to choose what to pack. The client
        /// side packs readersID, and the server side packs heuresLecteurOpenOnInput.
        /// </summary>
        public static bool isServer = false;
        #endregion
        #region version class
        /// <summary>
        /// Format version that Serialize writes first. Each later block is written and read only
        /// when this value exceeds its threshold (0, 2, 3, 4, 5). A value of 4 therefore carries
        /// the complement block, the handkey port and serialReaderSpeed, but neither service nor
        /// the resa-day list.
        /// </summary>
        private int _versionSerialisation = _versionClass;
        /// <summary>
        /// Static, so it is already initialized when the instance initializer above copies it. New
        /// instances therefore default to format 6, the highest threshold handled by Serialize.
        /// </summary>
        private static int _versionClass = 6;
        public void setVersionSerialisation(int value) { _versionSerialisation = value; }
        public int getVersionSerialisation() { return _versionSerialisation; }
        #endregion

        #region champs

        /// <summary>
        /// Written into both the binary stream and the LECTEUR_TOUCHPANEL row. Deserialize
        /// overwrites it with the value read from the stream.
        /// </summary>
        private string _version = "1267";
        public string version { get { return _version; } }

        /// <summary>
        /// The getter creates a default instance on first access when none is loaded. The setter
        /// lets loadFromFile, or any caller, replace the shared instance wholesale.
        /// </summary>
        public static TouchPanelCongig config
        {
            get { if (_config == null) _config = new TouchPanelCongig(); return _config; }
            set { _config = value; }
        }

        private int _readerID;
        /// <summary>
        /// Comma-separated reader ids. On the client, getComplement rebuilds it from reader1ID and
        /// reader2ID each time it runs. setComplement fills it from the readersID key.
        /// </summary>
        public string readersIDList = "";
        private ServerAccesType _serverAccesType;
        private string _serverIP = "127.0.0.1";	// adresse IP du serveur
        private int _serverPort = serverPort_defaut;
        /// <summary>
        /// Default for _serverPort. loadFromFile copies the port read from the XML into
        /// SocketsParam.serverPort.
        /// </summary>
        public const int serverPort_defaut = 4555;
        private byte _comNumberServerAcces;

        private int _readerID_USB = 0;
        private int _readerID_COM1 = 0;
        private int _readerID_COM2 = 0;
        public int readerID_COM3 = 0;
        public int readerID_COM4 = 0;
        public int comNumberSerialBadgeReader3 = 0;
        public int comNumberSerialBadgeReader4 = 0;

        private int _comNumberSerialBadgeReader = 0;
        private int _comNumberSerialBadgeReader2 = 0;
        
        private int _comNumberHandkey = 0;
        private BadgeReaderType _serialReaderType = BadgeReaderType.unknown;
        private BadgeReaderType _serialReader2Type = BadgeReaderType.unknown;

        private int _serialReader2Speed = 0;
        private int _serialReaderSpeed;
        private byte _serialReaderEndChar = 13;
        /// <summary>
        /// Zero means "use the first reader's end character": getbadgeReaders falls back to
        /// _serialReaderEndChar in that case.
        /// </summary>
        private byte _serialReader2EndChar = 0;

        private CommandRelayType _commandRelayType = CommandRelayType.serial;

        private byte _comNumberRelay = 1;
        private byte _comNumberRelay2 = 0;
        private byte _inputRelay1 = 0;
        private int _openRelayDelayInput1_ms = 0;
        private byte _inputRelay2 = 0;
        private int _openRelayDelayInput2_ms = 0;
        private byte _inputEtatRelay = 1;

        private byte _relay1_lecteurID = 0;
        private byte _relay2_lecteurID = 0;
        public byte comNumberRelay3 = 0;
        public byte comNumberRelay4 = 0;
        public byte relay3_lecteurID = 0;
        public byte relay4_lecteurID = 0;

        private byte _inputLecteur1 = 0;
        private byte _inputLecteur2 = 0;


        private byte _comNumberCompteur = 0;
        private bool _modeCompteur = false;

        private int _openRelayDelay_ms = 500;
        private int _openRelay2Delay_ms = 500;
        public int openRelay3Delay_ms = 500;
        public int openRelay4Delay_ms = 500;
        private int _displayMsgAccesDelay_ms = 4000;
        private string _mainMessageWait = "";
        private int _forcerRefusDelay_ms = 5000;

        private bool _useCheckBadgeValidOnTouchPanel = true;

        private byte _keyboardReaderEndChar = 36;
        private byte _keyboardReaderStartChar = 0;

        private byte _maxBadgeLenght = 0;
        private ModeleBadge _modelBadge = ModeleBadge.unknown;

        public const string BADGE_Manual_defaut = "314159";
        public const string BADGE_prox_Manual_defaut  = "314159";
        public const string BADGE_prox_forcerRefus_defaut_9  = "0A00099921";
        public const string BADGE_codebarre_forcerRefus_9  = "000009999923";
        public const string BADGE_forcerRefus_std  = "314159";
        public const string BADGE_codebarre_forcerRefus_std  = "314159";
        public const string BADGE_prox_forcerRefus_defaut_std  = "314159";
        public const string Badge_forcerRefus_list_defaut = "314159;000009999923;0A00099921";
        /// <summary>
        /// The three special-badge lists are semicolon-separated strings split by the get...List
        /// methods. The forcer-refus default packs three entries into one list, while the others
        /// start with a single entry.
        /// </summary>
        private string _badgeManual = BADGE_Manual_defaut;
        /// <summary>
        /// Joker configuration badge. isBadgeConfig accepts it only while _badgeConfig still equals
        /// BADGE_config_defaut. Once a site stores its own list, or setDefaultValues sets it to
        /// "0", the joker stops working.
        /// </summary>
        private const string _badgeJokerConfig = "314160";
        public const string BADGE_config_defaut = "314160";
        public const string BADGE_codebarre_config_defaut = "314160";
        public const string BADGE_prox_config_defaut = "314160";
        private string _badgeConfig = BADGE_config_defaut;
        private string _badgeForcerRefus = Badge_forcerRefus_list_defaut;

        private bool _checkActionToDoInterval_ms = true;
        private int _ckeckCountPassageInterval_ms = 0;

        private long _lastListIndividuMAJ_OnServeur_Ticks = 0;
        private bool _DoMAJConfig = false;

        private byte _phidgetInitComNumberRelay;

        private bool _showDivision = false;
        private bool _showMessage = false;
        private int _showMessageDelayMs = 3000;

        private bool _showValiderFermer = false;

        private bool _passageManuelInactif = false;

        private bool _compteurLecteurSeul = false;

        public AccesHebdoLecteurList heuresLecteurOpenOnInput = null;

        private bool _displayTotalPassagesOnService = true;

        private int _resaNWeeks = 2;

        private int _resaNJours = 14;

        private int _resaNJoursAvant = 5;

        private bool _showLogForm = false;

        private bool _dupliqueurAffichage = false;
        private bool _borneConsultation = false;
        private bool _borneEnrollement = false;

        private int _timeout_checkAcces_ms = 10000;

        /// <summary>
        /// Stamped at construction and carried in the binary stream. MAJFromServeur passes the
        /// received value to ServeurDateTime.initFromServeurConfig.
        /// </summary>
        private DateTime _currentDateTime = DateTime.Now;

        private bool _noLoadListIndividusOnStart = false;
        private bool _neverLoadListIndividusFromServeur = false;
        private bool _loadListIndividusOnService = false;
        private string _loadListIndividusHeures = "";
        private bool _loadListIndividuFromServeurWithMethodTextFile = false;

        private int _logLevel = 0;

        private bool _badgeOublie = false;
        private int _badgeOublieDelaiMs = 15000;


        private bool _ticketBadge = false;
        private bool _badgeJetable = false;
        private bool _buttonForcerRefus = false;
        private bool _buttonConfig = false;
        private bool _DisplayRestartServeur = false;
        private bool _buttonOpenRelay = false;
        private bool _displayInput1State = false;

        private byte _inputEmpecheAcces = 0;
        private bool _inputEmpecheAccesOnHigh = false;
        private string _EmpecheAccesMessage = "Plus de plateaux";

        private bool _displayRelayTest = false;
        private bool _resaDeleteAllowedForNextDay = false;

        private Service _service = Service.passage;
        private Service _serviceResaClosed = Service.manuel;

        private bool _activeTimerCheckConnexionIfConnected = false;
        private bool _activeTimerCheckConnexionIfNotConnected = true;
        private bool _activeTimerCheckConnexionIfSecoursMode = true;

        private string _IPAdress;
        [NonSerialized]
        private bool _secoursMode = false;
        private bool _startInSecoursMode = false;
        public bool loadFichierBadgesfromServeur = false;
        private bool _secoursOnlyIndivInList = true;
        private int _secoursNPassageMaxIndividu = 0;
        private int _displaySoldesIndividu_ms = 10000;
        private long _deltaToServeurTimeTicks = 0;
        private long _deltaToServeurDateTicks = 0;
        private bool _isBornePreEncaissement = false;

        // Sites
        private string _sitesID = "";

        // Resa sur plusieurs jours
        private bool _resaForNextRepas = true;
        [NonSerialized]
        public PhotocopieParams photocopieParams = null;
        
        [NonSerialized]
        private Resa_jours_list _resaJoursList = null;
        private bool _confirmEachResa = false;
        private bool _closeResaOnValidation = false;

        private int _afficheurCom = 0;
        private int _serialCommandCom = 0;
        private int _printerCom = 0;
        private int _printerPaperEnd = 0;
        private string _ticketTitre;
        private bool _printTicketPassage = false;
        private string _printerName = "";
        
        private bool _prestationChoisir = false;
        private string _prestationsID = "";
        private string _prestationsDes = "";

        public ModeleTouchPanel modeleTouchPanel = ModeleTouchPanel.unknown;
        
        private bool _serveurAction = false;
        
        private bool _buttonClose_show = false;
        private bool _buttonCafetOpen_show = false;

        private bool _disconnectAfterEachCall = false;


        /// <summary>
        /// Refreshes the timestamp at the moment of construction. The field initializer has already
        /// set it once.
        /// </summary>
        public TouchPanelCongig() { _currentDateTime = DateTime.Now; }

        private string _help_serverAccesType_values = "ip,serial,inside,demo";
        private string _help_commandRelayType_values = "serial,phidget";
        private string _help_readerType_values = "unknown, barcode, prox, proxMyFare, prox_bi_techno ";
        private string _help_ModeleBadge = "";

        // *** STUDENTS ***
        private bool _displaySolde = true;
        private bool _displaySoldeNRepasSeulForStudents = true;
        private bool _displaySoldeStudents = true;



        #endregion

        /// <summary>
        /// Fixes the format version Serialize will write. Passing 3, for example, drops
        /// serialReaderSpeed, service and the resa-day list from the stream, because those blocks
        /// need a version above 3 or 4.
        /// </summary>
        public TouchPanelCongig(int v_versionClass)
        {
            setVersionSerialisation(v_versionClass);
        }

        /// <summary>
        /// Fills this instance from several tables for one reader id. It reads the
        /// LECTEUR_TOUCHPANEL row, then clears its DO_MAJ_CONFIG flag, then reads the last badge
        /// update time. It then reads the LECTEUR row with any reservation windows, the badge
        /// params, and finally PARAM_RESA. A column is applied only when it is not DBNull, so
        /// absent values keep their current settings. Values go through the property setters, so
        /// their clamping applies: a stored displayMsgAccesDelay_ms of 800 becomes 4000.
        /// </summary>
        public void loadFromBase(int v_readerID, DMISQLInterface SQL)
        {
            DataRow dr = null;
            DataTable dt = null;

            dt = SQL.Select("select * from LECTEUR_TOUCHPANEL where id=" + v_readerID.ToString());

            if (dt != null && dt.Rows.Count > 0)
            {
                dr = dt.Rows[0];
             
                if (!dr.IsNull("id"))
                    readerID = (int)dr["id"];

                if (dr["serverAccesType"] != System.DBNull.Value)
                    serverAccesType = (ServerAccesType)(int)dr["serverAccesType"];

                if (dr["comNumberSerialBadgeReader"] != System.DBNull.Value)
                    comNumberSerialBadgeReader = (int)dr["comNumberSerialBadgeReader"];

                if (dr["serialReaderType"] != System.DBNull.Value)
                    serialReaderType = (BadgeReaderType)(int)dr["serialReaderType"];

                // Wrapped separately, so a missing column or a value that does not unbox to int is
                // skipped silently. Unwrapped columns let such errors leave the method.
                try
                {
                    if (dr["serialReaderSpeed"] != System.DBNull.Value)
                        serialReaderSpeed = (int)dr["serialReaderSpeed"];
                }
                catch { }
                // Convert.ToByte throws OverflowException for values above 255 or below 0. Nothing
                // here catches it, so the rest of the load is abandoned.
                if (dr["serialReaderEndChar"] != System.DBNull.Value)
                    serialReaderEndChar = Convert.ToByte((int)dr["serialReaderEndChar"]);

                if (dr["commandRelayType"] != System.DBNull.Value)
                    commandRelayType = (CommandRelayType)(int)dr["commandRelayType"];

                if (dr["comNumberRelay"] != System.DBNull.Value)
                    comNumberRelay = Convert.ToByte((int)dr["comNumberRelay"]);
                try
                {
                    if (dr["comNumberHandKey"] != System.DBNull.Value)
                        comNumberHandkey = Convert.ToByte((int)dr["comNumberHandKey"]);
                }
                catch { }

                if (dr["openRelayDelay_ms"] != System.DBNull.Value)
                    openRelayDelay_ms = (int)dr["openRelayDelay_ms"];

                if (dr["displayMsgAccesDelay_ms"] != System.DBNull.Value)
                    displayMsgAccesDelay_ms = (int)dr["displayMsgAccesDelay_ms"];

                if (dr["forcerRefusDelay_ms"] != System.DBNull.Value)
                    forcerRefusDelay_ms = (int)dr["forcerRefusDelay_ms"];

                if (dr["keyboardReaderEndChar"] != System.DBNull.Value)
                    keyboardReaderEndChar = Convert.ToByte((int)dr["keyboardReaderEndChar"]);

                if (dr["DO_MAJ_CONFIG"] != System.DBNull.Value)
                    DoMAJConfig = ((int)dr["DO_MAJ_CONFIG"]) == 1;

                if (dr["timeout_checkAcces_ms"] != System.DBNull.Value)
                    timeout_checkAcces_ms = (int)dr["timeout_checkAcces_ms"];

                if (dr["COMNUMBERCOMPTEUR"] != System.DBNull.Value)
                    comNumberCompteur = Convert.ToByte((int)dr["COMNUMBERCOMPTEUR"]);

                if (dr["MAXBADGELENGHT"] != System.DBNull.Value)
                    maxBadgeLenght = Convert.ToByte((int)dr["MAXBADGELENGHT"]);

                if (dr["BADGECONFIG"] != System.DBNull.Value)
		{
                    // The database stores the list with commas, while the in-memory form uses
                    // semicolons for getBadgeConfigList. For example, "314160,123456" becomes
                    // "314160;123456". saveToBase converts it back.
                    badgeConfig = dr["BADGECONFIG"].ToString().Replace(',',';');
		}

                if (dr["SHOWDIVISION"] != System.DBNull.Value)
                    showDivision = ((int)dr["SHOWDIVISION"]) == 1;

                if (dr["SHOWMESSAGE"] != System.DBNull.Value)
                    showMessage = ((int)dr["SHOWMESSAGE"]) == 1;

                if (dr["SHOWMESSAGE_DELAY_MS"] != System.DBNull.Value)
                    showMessageDelayMs = ((int)dr["SHOWMESSAGE_DELAY_MS"]);

                if (dr["SHOW_VALIDER_FERMER"] != System.DBNull.Value)
                    showValiderFermer = ((int)dr["SHOW_VALIDER_FERMER"]) == 1;

                if (dr["NO_LOAD_INDIVIDU_ONSTART"] != System.DBNull.Value)
                    noLoadListIndividusOnStart = ((int)dr["NO_LOAD_INDIVIDU_ONSTART"]) == 1;

                if (dr["LOAD_INDIVIDU_ONSERVICE"] != System.DBNull.Value)
                    loadListIndividusOnService = ((int)dr["LOAD_INDIVIDU_ONSERVICE"]) == 1;
            }

            try
            {
                // Consumes the reload request once the settings have been read. It runs even when
                // no row was found, and failures are ignored.
                SQL.Exec("update LECTEUR_TOUCHPANEL set DO_MAJ_CONFIG=0 where id=" + v_readerID.ToString());
            }
            catch { };

            try
            {
                // If the table is empty or the value is null, the cast throws and the catch resets
                // the ticks to 0.
                DateTime dtt = (DateTime)SQL.SelectValue("select LAST_MAJ_BADGE from MAJ_INDIVIDU");
                this.lastListIndividuMAJ_OnServeur_Ticks = dtt.Ticks;
            }
            catch
            {
                this.lastListIndividuMAJ_OnServeur_Ticks = 0;
            };

            try
            {
                // Takes the value from the shared row with id 0 first. The reader's own LECTEUR
                // row below may then override it, because getbool_ifNotNullAndExists keeps the
                // current value when the column is absent or null. Swapping the two steps would
                // let the shared row win.
                displaySoldeNRepasSeulForStudents = SQL.SelectInt("select DISPLAYSOLDE_NREPASSEUL from LECTEUR where id = 0") == 1;
            }
            catch { }

            dt = SQL.Select("select * from LECTEUR where id=" + v_readerID.ToString());

            if (dt != null && dt.Rows.Count > 0)
            {
                dr = dt.Rows[0];

                if (!dr.IsNull("service")) _service = (Service)((int)dr["service"]);

                displaySoldeNRepasSeulForStudents = QUAMERADataRow.getbool_ifNotNullAndExists(dr, "DISPLAYSOLDE_NREPASSEUL", displaySoldeNRepasSeulForStudents);
                
                // Only the resa_jour service loads a fallback service and the booking windows.
                // Without a SERVICE_HORS_RESA value the fallback is manuel, which serviceCurrent
                // treats as "no fallback".
                if (_service == Service.resa_jour)
                {
                    if (!dr.IsNull("SERVICE_HORS_RESA"))
                        _serviceResaClosed = (Service)((int)dr["SERVICE_HORS_RESA"]);
                    else
                        _serviceResaClosed = (Service)(Service.manuel);

                    // Takes the windows for this reader plus the shared ones (null lecteur). Rows
                    // missing debut, fin or jour_reserver are excluded, and the result is ordered
                    // by start time.
                    dt = SQL.Select("select * from RESA_JOURS where (lecteur = " + v_readerID.ToString() + " or lecteur is null) and (debut is not null) and (fin is not null) and (jour_reserver is not null) order by debut");
                    
                    // A new list is created only when rows exist. With no rows, the previously
                    // held list, if any, stays in place.
                    if (dt.Rows.Count > 0)
                        setResa_jours_list(new Resa_jours_list());
                    
                    foreach (DataRow row in dt.Rows)
                    {
                        Resa_jours_list.Item item = new Resa_jours_list.Item();
                        // The int column is narrowed to a byte, so values above 255 wrap without
                        // an error.
                        item.jour_reserver = (byte)((int)row["jour_reserver"]);
                        item.debut = (DateTime)row["debut"];
                        item.fin = (DateTime)row["fin"];

                        if (!row.IsNull("prestation"))
                            item.prestation = (int)row["prestation"];
                        if (!row.IsNull("lecteur"))
                            item.lecteur = (int)row["lecteur"];

                        resaJoursList().list.Add(item);
                    }
                }
            }

           

            // Mirrors the badge params when they are loaded and falls back to false otherwise. The
            // getter can still force false depending on modelBadge.
            if (Badge.badgeParams != null)
               useCheckBadgeValidOnTouchPanel = Badge.badgeParams.checkBadgeValidOnTouchPanel;
	     else
	       useCheckBadgeValidOnTouchPanel=false;
            
            if (Badge.badgeParams != null)
                setSitesID(Badge.badgeParams.sitesID);

            try
            {
            	dt = SQL.Select("select * from PARAM_RESA");
                if (dt != null && dt.Rows.Count > 0)
                {
                    dr = dt.Rows[0];

                    // N_JOURS_AVANT is taken as stored. N_JOURS_APRES replaces the forward window
                    // only when positive, and otherwise it resets to 14. Any failure, such as a
                    // missing table, keeps the previous values of 5 and 14.
                    _resaNJoursAvant=QUAMERADataRow.getInt(dr, "N_JOURS_AVANT");
                    
                    if (QUAMERADataRow.getInt(dr, "N_JOURS_APRES") > 0)
                        _resaNJours=QUAMERADataRow.getInt(dr, "N_JOURS_APRES");
                    else
                    	_resaNJours=14;
                }
            }
            catch { }
        }
        
	/// <summary>
	/// Writes this configuration back for readerID. It creates the LECTEUR row (designation
	/// "TouchPanel &lt;id&gt;", service 1) and the LECTEUR_TOUCHPANEL row when they are missing. It
	/// then issues one UPDATE with every mapped column, followed by a separate UPDATE for the
	/// handkey port.
	/// </summary>
	public void saveToBase(DMISQLInterface SQL)
        {

            // Id 0 is treated as "no reader", and nothing is written.
            if (readerID == 0) return;

            if (SQL.SelectInt("select count(*) from LECTEUR where id="
                + readerID.ToString()) == 0)
                SQL.Exec("insert into LECTEUR (ID,DESIGNATION,SERVICE) values ("
                      + readerID.ToString()
                      + "," + QUAMERAString.addQuotes("TouchPanel " + readerID.ToString())
                      + ",1)");
            
            if (SQL.SelectInt("select count(*) from LECTEUR_TOUCHPANEL where id="
                + readerID.ToString()) == 0)
                SQL.Exec("insert into LECTEUR_TOUCHPANEL (ID) values ("
                      + readerID.ToString() + ")");

            // Each FormatFieldName call appends ` ,"NAME" = ` with the name uppercased and quoted
            // by addGuillemets. The value concatenated after it completes the pair, so the first
            // pair must be written by hand without the leading comma.
            SQL.Exec("update LECTEUR_TOUCHPANEL set " + QUAMERAString.addGuillemets("SERVERACCESTYPE").ToUpper() + " = " + ((int)serverAccesType).ToString()
                + FormatFieldName("comNumberSerialBadgeReader") + comNumberSerialBadgeReader.ToString()
                + FormatFieldName("serialReaderType") + ((int)serialReaderType).ToString()
                + FormatFieldName("serialReaderEndChar") + serialReaderEndChar.ToString() 
                + FormatFieldName("commandRelayType") + ((int)commandRelayType).ToString()
                + FormatFieldName("comNumberRelay") + comNumberRelay.ToString()
                + FormatFieldName("openRelayDelay_ms") + openRelayDelay_ms.ToString()
                + FormatFieldName("displayMsgAccesDelay_ms") + displayMsgAccesDelay_ms.ToString()
                + FormatFieldName("forcerRefusDelay_ms") + forcerRefusDelay_ms.ToString()
                + FormatFieldName("keyboardReaderEndChar") + keyboardReaderEndChar.ToString()
                + FormatFieldName("timeout_checkAcces_ms") + timeout_checkAcces_ms.ToString()
                + FormatFieldName("version") + QUAMERAString.addQuotes(version)
                + FormatFieldName("COMNUMBERCOMPTEUR") + comNumberCompteur.ToString()
                + FormatFieldName("MAXBADGELENGHT") + maxBadgeLenght.ToString()
                + FormatFieldName("BADGECONFIG") + QUAMERAString.addQuotes(badgeConfig.Replace(';',','))
                + FormatFieldName("SHOWDIVISION") + QUAMERAConvert.boolToInt(showDivision).ToString()
                + FormatFieldName("SHOWMESSAGE") + QUAMERAConvert.boolToInt(showMessage).ToString()
                + FormatFieldName("SHOW_VALIDER_FERMER") + QUAMERAConvert.boolToInt(showValiderFermer).ToString()
                + FormatFieldName("NO_LOAD_INDIVIDU_ONSTART") + QUAMERAConvert.boolToInt(noLoadListIndividusOnStart).ToString()
                + FormatFieldName("LOAD_INDIVIDU_ONSERVICE") + QUAMERAConvert.boolToInt(loadListIndividusOnService).ToString()
                + FormatFieldName("SHOWMESSAGE_DELAY_MS") + showMessageDelayMs.ToString()
                + " where ID=" + readerID.ToString());
            try
            {
                // Kept apart from the main UPDATE and its failure is swallowed, so an error on
                // this column does not undo the other settings.
                SQL.Exec("update LECTEUR_TOUCHPANEL set " + QUAMERAString.addGuillemets("COMNUMBERHANDKEY") + " = " + comNumberHandkey.ToString() + " where ID=" + readerID.ToString());
            }
            catch { }

        }


        /// <summary>
        /// Produces the separator and column prefix for the next SET pair. For example,
        /// "showDivision" gives ` ,` followed by the quoted "SHOWDIVISION" and ` = `.
        /// </summary>
        private string FormatFieldName(string fieldname) { return " ," + QUAMERAString.addGuillemets(fieldname.ToUpper()) + " = "; }
	
	/// <summary>
        /// Vérifie que lecteur tactile doit recharger le fichier de configuration
        /// </summary>
        /// <param name="v_readerID"></param>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool DoMAJConfigFromBase(int v_readerID, DMISQLInterface SQL)
        {
            // Any query error, such as a missing row or column, is reported as "no update
            // requested" rather than thrown.
            try
            {
                return (SQL.SelectInt("select DO_MAJ_CONFIG from LECTEUR_TOUCHPANEL where id=" + v_readerID.ToString()) == 1);
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// Mise à jour depuis le serveur
        /// </summary>
        /// <param name="cf"></param>
        /// <returns></returns>
        public bool MAJFromServeur(TouchPanelCongig cf)
        {
            // Fields received under the DoMAJConfig flag are applied only when the server set that
            // flag. Among them, an empty string, an unknown type or a zero delay keeps the local
            // value, whereas COM numbers and flags are copied even when zero. Service, resa, sites
            // and time settings are applied on every call. The return value compares a signature
            // built before and after those changes, so only a change to service, fallback service,
            // sites or badge checking yields true.
            bool paramsChanged = false;

            if (cf.DoMAJConfig)
            {
                if (cf._badgeConfig != "")
                    this._badgeConfig = cf._badgeConfig;

                if (cf._badgeForcerRefus != "")
                    this._badgeForcerRefus = cf._badgeForcerRefus;

                if (cf._badgeManual != "")
                    this._badgeManual = cf._badgeManual;

                if (cf._commandRelayType != CommandRelayType.unknown)
                    this._commandRelayType = cf._commandRelayType;

                this._comNumberRelay = cf._comNumberRelay;
                this._comNumberSerialBadgeReader = cf._comNumberSerialBadgeReader;
                this._comNumberHandkey = cf._comNumberHandkey;
                this._comNumberCompteur = cf._comNumberCompteur;

                if (cf._displayMsgAccesDelay_ms != 0)
                    this._displayMsgAccesDelay_ms = cf._displayMsgAccesDelay_ms;

                if (cf._forcerRefusDelay_ms != 0)
                    this._forcerRefusDelay_ms = cf._forcerRefusDelay_ms;

                if (cf._openRelayDelay_ms != 0)
                    this._openRelayDelay_ms = cf._openRelayDelay_ms;

                // Assigned through the property, so a received 2000 is raised to 4000 while 0
                // passes through unchanged.
                this.timeout_checkAcces_ms = cf.timeout_checkAcces_ms;
                this._keyboardReaderEndChar = cf._keyboardReaderEndChar;
                this._keyboardReaderStartChar = cf._keyboardReaderStartChar;
                this._serialReaderEndChar = cf._serialReaderEndChar;

                if (cf._serialReaderType != BadgeReaderType.unknown)
                    this._serialReaderType = cf._serialReaderType;

                this._maxBadgeLenght = cf._maxBadgeLenght;
                this._showDivision = cf._showDivision;
                this._showMessage = cf._showMessage;

                if (cf._showMessageDelayMs != 0)
                    this._showMessageDelayMs = cf._showMessageDelayMs;

                this._showValiderFermer = cf._showValiderFermer;
                this._noLoadListIndividusOnStart = cf._noLoadListIndividusOnStart;
                this._loadListIndividusOnService = cf._loadListIndividusOnService;
            }

            MIVENIX.ServeurDateTime.initFromServeurConfig(cf.currentDateTime);
            this.lastListIndividuMAJ_OnServeur_Ticks = cf.lastListIndividuMAJ_OnServeur_Ticks;


            // Captured before any change so it can be compared with configNewChecker below. For
            // example, a switch from passage to resa_jour changes the first segment and makes the
            // method return true.
            string configChecker = this._service.ToString() + "-"
                   
                + this._serviceResaClosed.ToString() + "-"
                
                + this._sitesID + "-"
                + this.useCheckBadgeValidOnTouchPanel.ToString();
                

            // A received manuel service never overwrites the local service.
            if (cf._service != Service.manuel)
                this._service = cf._service;

            this._serviceResaClosed = cf.serviceResaClosed;

            // A null list from the server keeps the local windows. Otherwise this instance takes
            // the received list object itself.
            if (cf.resaJoursList() != null)
                setResa_jours_list(cf.resaJoursList());
                
            if (cf.resaNJours > 0)
            {
                resaNJours = cf.resaNJours;
                // The 54 is only visible through resaNWeeks when _resaNJours later drops to 0.
                // While days are positive, the getter derives weeks from them instead.
                resaNWeeks = 54;
            }

            resaNJoursAvant = cf.resaNJoursAvant;

            if (cf.sitesID != "")
                sitesID = cf.sitesID;


            useCheckBadgeValidOnTouchPanel = cf.useCheckBadgeValidOnTouchPanel;
            displaySoldeNRepasSeulForStudents = cf.displaySoldeNRepasSeulForStudents;
            
            if (cf.heuresLecteurOpenOnInput != null)
                heuresLecteurOpenOnInput = cf.heuresLecteurOpenOnInput;

            string configNewChecker = this._service.ToString() + "-"
                 
                + this._serviceResaClosed.ToString() + "-"
                
                + this._sitesID + "-"
                + this.useCheckBadgeValidOnTouchPanel.ToString();


            // loadbadgeParams reads the shared static config, not this instance, so the badge
            // model it copies comes from TouchPanelCongig.config.
            if (Badge.badgeParams == null)
                loadbadgeParams();

            return (configChecker != configNewChecker);
        }
        #region virtual
        /// <summary>
        /// Short identity text: id, version string and touch-panel model.
        /// </summary>
        public override string ToString()
        {
            return " ID : " + _readerID.ToString()
                + " - version : " + version
                + " - Modele : " + modeleTouchPanel.ToString();
        }
        public string ToLongString()
        {
            return " ID : " + _readerID.ToString()
                + " - version : " + version
                + " - ect ... ";
        }
        #endregion

        /// <summary>
        /// Méthodes particulières
        /// </summary>
        public void setDefaultValues()
        {

            // Badge lists are set to "0" rather than to the declared defaults. This disables the
            // joker configuration badge, since isBadgeConfig accepts it only while _badgeConfig
            // equals BADGE_config_defaut. The reader type becomes rs232 and the speed becomes
            // 9600.
            _badgeConfig = "0";
            _badgeManual = "0";
            _badgeForcerRefus = "0";
            _commandRelayType = CommandRelayType.serial;
            _comNumberRelay = 1;
            _comNumberSerialBadgeReader = 0;
            _comNumberHandkey = 0;
            _comNumberCompteur = 0;
            _comNumberServerAcces = 2;
            _displayMsgAccesDelay_ms = 4000;

            _displaySolde = true;
            _displaySoldeStudents = true;

            _forcerRefusDelay_ms = 5000;
            _keyboardReaderEndChar = 36;
            _keyboardReaderStartChar = 0;
            _maxBadgeLenght = 0;
            _readerID = 0;
            readerID_USB = 0;
            readerID_COM1 = 0;
            readerID_COM2 = 0;

            _serialReaderEndChar = 13;
            _serialReaderType = BadgeReaderType.rs232;
            _serverAccesType = ServerAccesType.ip;
            _serverIP = "127.0.0.1";
            _currentDateTime = DateTime.Now;
            _timeout_checkAcces_ms = 10000;
            _serialReaderSpeed = 9600;
            _activeTimerCheckConnexionIfConnected = false;
            _activeTimerCheckConnexionIfNotConnected = true;
            _activeTimerCheckConnexionIfSecoursMode = true;
        }

        #region fonctions subordonnées aux properties

        public int readerID { get { return _readerID; } set { _readerID = value; } }

        // Type d'acces au serveur 
        public ServerAccesType serverAccesType { get { return _serverAccesType; } set { _serverAccesType = value; } }
        // Adresse IP du serveur 
        public string serverIP { get { return _serverIP; } set { _serverIP = value; } }
        public int serverPort { get { return _serverPort; } set { _serverPort = value; } }
        // Numero de COM sur le terminal pour joindre le serveur par port série
        public byte comNumberServerAcces { get { return _comNumberServerAcces; } set { _comNumberServerAcces = value; } }

        public int readerID_USB { get { return _readerID_USB; } set { _readerID_USB = value; } }
        public int readerID_COM1 { get { return _readerID_COM1; } set { _readerID_COM1 = value; } }
        /// <summary>
        /// Falls back to the main reader id when no COM1 id is set.
        /// </summary>
        public int reader1ID { get { if (_readerID_COM1 != 0) return _readerID_COM1; else return _readerID; } }
        /// <summary>
        /// Returns 0 when no second reader id is set. getComplement leaves such a zero out of
        /// readersIDList.
        /// </summary>
        public int reader2ID { get { if (_readerID_COM2 != 0) return _readerID_COM2; else return 0; } }
        public int readerID_COM2 { get { return _readerID_COM2; } set { _readerID_COM2 = value; } }

        // Numero de COM du lecteur de badge
        public int comNumberSerialBadgeReader { get { return _comNumberSerialBadgeReader; } set { _comNumberSerialBadgeReader = value; } }
        public int comNumberSerialBadgeReader2 { get { return _comNumberSerialBadgeReader2; } set { _comNumberSerialBadgeReader2 = value; } }

        public int comNumberHandkey { get { return _comNumberHandkey; } set { _comNumberHandkey = value; } }


        // Type de lecteur de badge
        public BadgeReaderType serialReaderType { get { return _serialReaderType; } set { _serialReaderType = value; } }
        public BadgeReaderType serialReader2Type { get { return _serialReader2Type; } set { _serialReader2Type = value; } }

	public int serialReader2Speed { get { return _serialReader2Speed; } set { _serialReader2Speed = value; } }

        // Vitesse pour les lecteurs de badge par port série ou USB
        public int serialReaderSpeed { get { return _serialReaderSpeed; } set { _serialReaderSpeed = value; } }

        public byte serialReaderEndChar { get { return _serialReaderEndChar; } set { _serialReaderEndChar = value; } }
        public byte serialReader2EndChar { get { return _serialReader2EndChar; } set { _serialReader2EndChar = value; } }
        /// <summary>
        /// Builds the reader objects in a fixed order: COM reader 1, 2, 3, 4, then the handkey
        /// reader. It also fills in the first two port numbers. A reader id set without a port gets
        /// COM1 or COM2 written into the fields, so the call changes this instance. For example,
        /// readerID_COM2 = 7 with no second port and an unknown second type yields a COM2 reader of
        /// the first reader's type, tagged with id 7.
        /// </summary>
        public ArrayList getbadgeReaders()
        {
            ArrayList list = new ArrayList();
            if (_comNumberSerialBadgeReader == 0 && readerID_COM1 != 0)
                _comNumberSerialBadgeReader = 1;
            if (_comNumberSerialBadgeReader2 == 0 && readerID_COM2 != 0)
                _comNumberSerialBadgeReader2 = 2;

            CommonBadgeReaderSerial r;

            if (_comNumberSerialBadgeReader > 0)
            {
                r = createSerialReader((byte)_comNumberSerialBadgeReader, _serialReaderType);
                r.serialReaderEndChar = _serialReaderEndChar;
                if (readerID_COM1 != 0) r.readerID = readerID_COM1;
                list.Add(r);
            }

            if (_comNumberSerialBadgeReader2 > 0)
            {
                if (_serialReader2Type != BadgeReaderType.unknown)
                    r = createSerialReader((byte)_comNumberSerialBadgeReader2, _serialReader2Type);
                else
                    r = createSerialReader((byte)_comNumberSerialBadgeReader2, _serialReaderType);

                if (_serialReader2EndChar == 0)
                    r.serialReaderEndChar = _serialReaderEndChar;
                else
                    r.serialReaderEndChar = _serialReader2EndChar;

                // The second reader gets its own baud rate only when it is set and differs from
                // the first. Otherwise it keeps whatever createSerialReader chose.
                if (_serialReader2Speed != 0 && _serialReader2Speed != _serialReaderSpeed)
                    r.baudRate = _serialReader2Speed;

                list.Add(r);

                if (readerID_COM2 != 0)
                    r.readerID = readerID_COM2;
            }

            // Readers 3 and 4 reuse the first reader's type and end character. Each is added only
            // when its port number is positive.
            if (comNumberSerialBadgeReader3 > 0)
            {
                r = createSerialReader((byte)comNumberSerialBadgeReader3, _serialReaderType);
                r.serialReaderEndChar = _serialReaderEndChar;
                if (readerID_COM3 != 0) r.readerID = readerID_COM3;
                list.Add(r);
            }
            
            if (comNumberSerialBadgeReader4 > 0)
            {
                r = createSerialReader((byte)comNumberSerialBadgeReader4, _serialReaderType);
                r.serialReaderEndChar = _serialReaderEndChar;
                if (readerID_COM4 != 0) r.readerID = readerID_COM4;
                list.Add(r);
            }


            // The handkey reader is appended last and takes its port directly, with none of the
            // serial-reader settings.
            if (_comNumberHandkey != 0)
            {
                HandkeyRS232Reader ohr = new HandkeyRS232Reader(_comNumberHandkey);
                list.Add(ohr);
            }

            return list;
        }

        
        /// <summary>
        /// Picks the reader class from the type. myFare readers receive maxBadgeLenght when it is
        /// positive. idCaptKorrigo readers take only the port. Every other type becomes a plain
        /// BadgeReaderSerial. The configured speed is applied only above 9600, so 9600 or less
        /// keeps the reader's own default rate.
        /// </summary>
        public CommonBadgeReaderSerial createSerialReader(byte comNum, BadgeReaderType readerType)
        {
            CommonBadgeReaderSerial r = null;

            if (readerType == BadgeReaderType.myFare)
            {
                BadgeReaderSerialMyFare br;

                if (maxBadgeLenght > 0)
                    br = new BadgeReaderSerialMyFare((int)comNum, (int)maxBadgeLenght);
                else
                    br = new BadgeReaderSerialMyFare((int)comNum);

                if (_serialReaderSpeed > 9600)
                    br.baudRate = _serialReaderSpeed;

                r = br;

            }
            else if (readerType == BadgeReaderType.idCaptKorrigo)
            {

                r = new BadgeReaderSerialIDCaptKorrigo(comNum);

            }
            else
            {
                BadgeReaderSerial br;
                br = new BadgeReaderSerial(comNum);
                if (_serialReaderSpeed > 9600)
                    br.baudRate = _serialReaderSpeed;
                r = br;
            }
            return r;
        }


        public ModeleBadge modelBadge
        {
            get { return _modelBadge; }
            set { _modelBadge = value; }
        }

        public CommandRelayType commandRelayType { get { return _commandRelayType; } set { _commandRelayType = value; } }
        // Numero de COM du relais
        public byte comNumberRelay { get { return _comNumberRelay; } set { _comNumberRelay = value; } }
        public byte comNumberRelay2 { get { return _comNumberRelay2; } set { _comNumberRelay2 = value; } }

        public byte inputRelay1 { get { return _inputRelay1; } set { _inputRelay1 = value; } }
        public int openRelayDelayInput1_ms { get { return _openRelayDelayInput1_ms; } set { _openRelayDelayInput1_ms = value; } }
        public byte inputRelay2 { get { return _inputRelay2; } set { _inputRelay2 = value; } }
        public int openRelayDelayInput2_ms { get { return _openRelayDelayInput2_ms; } set { _openRelayDelayInput2_ms = value; } }
        public byte inputEtatRelay { get { return _inputEtatRelay; } set { _inputEtatRelay = value; } }

        public byte relay1_lecteurID { get { return _relay1_lecteurID; } set { _relay1_lecteurID = value; } }
        public byte relay2_lecteurID { get { return _relay2_lecteurID; } set { _relay2_lecteurID = value; } }

        public byte inputLecteur1 { get { return _inputLecteur1; } set { _inputLecteur1 = value; } }
        public byte inputLecteur2 { get { return _inputLecteur2; } set { _inputLecteur2 = value; } }

        // Numero de COM du compteur de passage
        public byte comNumberCompteur { get { return _comNumberCompteur; } set { _comNumberCompteur = value; } }

	public bool modeCompteur { get { return _modeCompteur; } set { _modeCompteur = value; } }

        // Delai d'impulsion du relais en ms
        public int openRelayDelay_ms { get { return _openRelayDelay_ms; } set { _openRelayDelay_ms = value; } }
        public int openRelay2Delay_ms { get { return _openRelay2Delay_ms; } set { _openRelay2Delay_ms = value; } }
        // delai d'affichage des messages validation,attente, ect..
        public int displayMsgAccesDelay_ms { get { return _displayMsgAccesDelay_ms; } set { if (value < 1500 || value > 20000) _displayMsgAccesDelay_ms = 4000; else _displayMsgAccesDelay_ms = value; } }
        public string mainMessageWait
        {
            get { return _mainMessageWait; }
            set { _mainMessageWait = value; }
        }
        // delai d'affichage du message forcer refus
        public int forcerRefusDelay_ms { get { return _forcerRefusDelay_ms; } set { if (value < 1500 || value > 20000) _forcerRefusDelay_ms = 4000; else _forcerRefusDelay_ms = value; } }

        public bool useCheckBadgeValidOnTouchPanel
        {
            get
            {
                // Only the five listed badge models, unknown included, honour the stored setting;
                // any other model reads as false. The setter still stores the value, so it
                // reappears if the model changes back.
                if (_modelBadge != ModeleBadge.TKT40v2_nordaBex
                    && _modelBadge != ModeleBadge.inside_usbInsitu_prog
                    && _modelBadge != ModeleBadge.unknown
                    && _modelBadge != ModeleBadge.velleLio
                    && _modelBadge != ModeleBadge.TKT40v2_renleRa)
                    return false;
                else
                    return _useCheckBadgeValidOnTouchPanel;
            }
            set { _useCheckBadgeValidOnTouchPanel = value; }
        }


        public byte keyboardReaderEndChar { get { return _keyboardReaderEndChar; } set { _keyboardReaderEndChar = value; } }
        public byte keyboardReaderStartChar { get { return _keyboardReaderStartChar; } set { _keyboardReaderStartChar = value; } }

        public byte maxBadgeLenght { get { return _maxBadgeLenght; } set { _maxBadgeLenght = value; } }

        /// <summary>
        /// Matches one list entry against a read badge. An exact match counts. So does a badge that
        /// contains "0A" and also contains an entry of at least six characters. For example, entry
        /// "123456" matches badge "0A00123456", but not "9912345600", which has no "0A". An empty
        /// entry matches only an empty badge.
        /// </summary>
        public bool isThisBadgeCodeBarreOrProx(string v_badgeModel, string v_badgeToCheck)
        {
            if (v_badgeToCheck == v_badgeModel)
                return true;

            else if (v_badgeToCheck.IndexOf("0A") != -1 && v_badgeModel.Length >= 6 && v_badgeToCheck.IndexOf(v_badgeModel) >= 0)
                return true;

            return false;
        }
        public string badgeManual { get { return _badgeManual; } set { _badgeManual = value; } }
        public string[] getBadgeManualList()
        {
            // Split keeps empty entries, so "a;;b" gives three items. The empty one is harmless
            // because isThisBadgeCodeBarreOrProx accepts it only for an empty badge.
            return _badgeManual.Split(';');
        }
        public bool isBadgeManual(string v_badge)
        {
            string[] manualArray = getBadgeManualList();

            foreach (string mb in manualArray)
                if (isThisBadgeCodeBarreOrProx(mb, v_badge))
                    return true;

            return false;

        }


        public string badgeConfig { get { return _badgeConfig; } set { _badgeConfig = value; } }

        public string[] getBadgeConfigList()
        {
            return _badgeConfig.Split(';');
        }
        /// <summary>
        /// v_badge est-il un badge joker de passage en config
        /// </summary>
        /// <param name="v_badge"></param>
        /// <returns></returns>
        public bool isBadgeConfig(string v_badge)
        {
            // le joker ne vaut que tant que le site n'a pas donné ses propres badges de config
            if (_badgeConfig == BADGE_config_defaut && v_badge == _badgeJokerConfig) return true;
            // Also accepts the joker embedded in a longer read, under the same condition that the
            // configuration list is still the default.
            if (_badgeConfig == BADGE_config_defaut && v_badge.Length >= 6 && v_badge.IndexOf(_badgeJokerConfig) >= 0) return true;

            string[] configArray = getBadgeConfigList();

            foreach (string cb in configArray)
                if (isThisBadgeCodeBarreOrProx(cb, v_badge))
                    return true;

            return false;
        }


        public string badgeForcerRefus { get { return _badgeForcerRefus; } set { _badgeForcerRefus = value; } }

        public string[] getBadgeForcerRefusList()
        {
            return _badgeForcerRefus.Split(';');
        }
        public bool isBadgeForcerRefus(string v_badge)
        {
            string[] refusArray = getBadgeForcerRefusList();

            foreach (string fr in refusArray)
            {
                if (isThisBadgeCodeBarreOrProx(fr, v_badge))
                    return true;

                // Looser than the shared test: an entry of at least six characters found anywhere
                // after the first position of a badge longer than five matches without needing
                // "0A". For example, "314159" matches "00314159", but not "31415900", where it
                // sits at index 0.
                if (fr.Length >= 6 && v_badge.IndexOf(fr) > 0 && v_badge.Length > 5)
                    return true;
            }

            return false;

        }


        public bool checkActionToDoInterval_ms { get { return _checkActionToDoInterval_ms; } set { _checkActionToDoInterval_ms = value; } }

        public int ckeckCountPassageInterval_ms { get { return _ckeckCountPassageInterval_ms; } set { _ckeckCountPassageInterval_ms = value; } }

        public long lastListIndividuMAJ_OnServeur_Ticks { get { return _lastListIndividuMAJ_OnServeur_Ticks; } set { _lastListIndividuMAJ_OnServeur_Ticks = value; } }

        public bool DoMAJConfig { get { return _DoMAJConfig; } set { _DoMAJConfig = value; } }

        public bool showDivision { get { return _showDivision; } set { _showDivision = value; } }
        public bool showMessage { get { return _showMessage; } set { _showMessage = value; } }
        public int showMessageDelayMs { get { return _showMessageDelayMs; } set { _showMessageDelayMs = value; } }

        /// <summary>
        /// The photocopie service always hides this button, whatever is stored.
        /// </summary>
        public bool showValiderFermer { get { if (service == Service.photocopie) return false; else return _showValiderFermer; } set { _showValiderFermer = value; } }

        /// <summary>
        /// Reported as 0 under the photocopie service. The stored value is left untouched.
        /// </summary>
        public byte phidgetInitComNumberRelay { get { if (service == Service.photocopie) return 0; else return _phidgetInitComNumberRelay; } set { _phidgetInitComNumberRelay = value; } }

        public bool passageManuelInactif
        {
            get { return _passageManuelInactif; }
            set { _passageManuelInactif = value; }
        }

        public bool compteurLecteurSeul
        {
            get { return _compteurLecteurSeul; }
            set { _compteurLecteurSeul = value; }
        }

        public bool displayTotalPassagesOnService
        {
            get { return _displayTotalPassagesOnService; }
            set { _displayTotalPassagesOnService = value; }
        }

        public int resaNWeeks
        {
            get {
                // Derived from the day count when that count is positive: _resaNJours divided by 7
                // through QUAMERAMath, then passed to arrondiSup. The stored _resaNWeeks is used
                // only when the day count is zero or negative.
                if (_resaNJours > 0)
                {
                    return QUAMERAMath.arrondiSup(QUAMERAMath.divide(_resaNJours, 7));
                }
                else
                    return _resaNWeeks; 
            }
            set { _resaNWeeks = value; }
        }

        public int resaNJours
        {
            get { return _resaNJours; }
            set { _resaNJours = value; }
        }
        /// <summary>
        /// Read-only alias of resaNJours, the forward booking window.
        /// </summary>
        public int resaNJoursApres
        {
            get { return _resaNJours; }
        }
        public int resaNJoursAvant
        {
            get { return _resaNJoursAvant; }
            set { _resaNJoursAvant = value; }
        }

        public bool showLogForm
        {
            get { return _showLogForm; }
            set { _showLogForm = value; }
        }

        public bool dupliqueurAffichage
        {
            get { return _dupliqueurAffichage; }
            set { _dupliqueurAffichage = value; }
        }

        public bool borneConsultation
        {
            get { return _borneConsultation; }
            set { _borneConsultation = value; }
        }

        public bool borneEnrollement
        {
            get { return _borneEnrollement; }
            set { _borneEnrollement = value; }
        }

        public int timeout_checkAcces_ms
        {
            get { return _timeout_checkAcces_ms; }
            // Positive values below 4000 are raised to 4000. Zero and negative values are stored
            // as given. Zero makes every timeout_ method below return 0, whatever its fixed value.
            set { if ((value > 0) && (value < 4000)) _timeout_checkAcces_ms = 4000; else _timeout_checkAcces_ms = value; }
        }

        /// <summary>
        /// Fixed timeouts per exchange: 10 s for the photo reply, 4 s for config, count and
        /// database replies, and 60 s for the individual list. Each becomes 0 when
        /// timeout_checkAcces_ms is 0.
        /// </summary>
        public int timeout_getReponsePhoto_ms()
        {
            if (timeout_checkAcces_ms == 0) return 0;
            return 10000;
        }
        public int timeout_GET_CONFIG_ms()
        {
            if (timeout_checkAcces_ms == 0) return 0;
            return 4000;
        }
        public int timeout_GET_COUNT_PASSAGE_ms()
        {
            if (timeout_checkAcces_ms == 0) return 0;
            return 4000;
        }
        public int timeout_getReponseBase_ms()
        {
            if (timeout_checkAcces_ms == 0) return 0;
            return 4000;
        }
        public int timeout_getListIndividu_ms()
        {
            if (timeout_checkAcces_ms == 0) return 0;
            return 60000;
        }

        /// <summary>
        /// Packs extra settings into one key/value string, read and written by the binary format
        /// when the version is above 0. Reading rebuilds the string each time. Assigning parses it
        /// back into the fields.
        /// </summary>
        public string complement
        {
            get
            {
                return getComplement();
            }
            set { setComplement(value); }
        }

        /// <summary>
        /// The three boolean keys are written as bools. setComplement later treats only the text
        /// "1" as true. useCheckBadgeValidOnTouchPanel is read through its getter, so the packed
        /// value already reflects the model filter.
        /// </summary>
        private string getComplement()
        {
            Complement comp = new Complement();

            comp.setValue("resaDeleteAllowedForNextDay", _resaDeleteAllowedForNextDay);
            comp.setValue("modeleTouchPanel", ((int)modeleTouchPanel).ToString());
            comp.setValue("useCheckBadgeValidOnTouchPanel", useCheckBadgeValidOnTouchPanel);
            comp.setValue("sites", _sitesID);

            comp.setValue("resaNJoursAvant", resaNJoursAvant.ToString());
            comp.setValue("resaNJours", resaNJours.ToString());
            comp.setValue("displaySoldeNRepasSeulForStudents", displaySoldeNRepasSeulForStudents);

            // The client side rebuilds readersIDList from the current ids. For example, ids 3 and
            // 5 give "3,5", ids 0 and 5 give "5", and two zeros omit the key.
            if (!isServer)
            {
                readersIDList = "";
                if (reader1ID != 0) readersIDList = reader1ID.ToString();
                if (reader2ID != 0)
                {
                    if (readersIDList != "")
                        readersIDList = readersIDList + "," + reader2ID.ToString();
                    else
                        readersIDList = readersIDList + reader2ID.ToString();
                }

                if (readersIDList != "")
                    comp.setValue("readersID", readersIDList);
            }

            // Only the server side sends the opening hours, and only when the list is non-empty.
            if (isServer && heuresLecteurOpenOnInput != null && heuresLecteurOpenOnInput.list.Count > 0)
                comp.setValue("heuresLecteurOpenOnInput", heuresLecteurOpenOnInput.ToString());



            return comp.ToString();
        }

        /// <summary>
        /// Missing keys leave their settings unchanged, and values that fail to parse are skipped
        /// silently. resaNJours and resaNJoursAvant are written to their fields directly, and the
        /// opening-hours list is replaced only when it parses.
        /// </summary>
        private void setComplement(string value)
        {
            Complement comp = new Complement(value);

            if (comp.keyExists("resaDeleteAllowedForNextDay"))
                _resaDeleteAllowedForNextDay = comp.getValue("resaDeleteAllowedForNextDay") == "1";

            if (comp.keyExists("modeleTouchPanel"))
            {
                try
                {
                    modeleTouchPanel = (ModeleTouchPanel)System.Int32.Parse(comp.getValue("modeleTouchPanel"));
                }
                catch { }

            }

            if (comp.keyExists("useCheckBadgeValidOnTouchPanel"))
                useCheckBadgeValidOnTouchPanel = comp.getValue("useCheckBadgeValidOnTouchPanel") == "1";

            if (comp.keyExists("sites"))
                _sitesID = comp.getValue("sites");

            if (comp.keyExists("readersID"))
                readersIDList = comp.getValue("readersID");

            if (comp.keyExists("heuresLecteurOpenOnInput"))
            {
                try
                {
                    heuresLecteurOpenOnInput = new AccesHebdoLecteurList(comp.getValue("heuresLecteurOpenOnInput"));
                }
                catch { }
            }
            if (comp.keyExists("resaNJours"))
            {
                try
                {
                    _resaNJours = Int32.Parse(comp.getValue("resaNJours"));
                }
                catch { }
            }
            if (comp.keyExists("resaNJoursAvant"))
            {
                try
                {
                    _resaNJoursAvant = Int32.Parse(comp.getValue("resaNJoursAvant"));
                }
                catch { }
            }
            if (comp.keyExists("displaySoldeNRepasSeulForStudents"))
                _displaySoldeNRepasSeulForStudents = comp.getValue("displaySoldeNRepasSeulForStudents") == "1";
        }

        /// <summary>
        /// Read-only here. setcurrentDateTime and Deserialize are the ways to change it after
        /// construction.
        /// </summary>
        public DateTime currentDateTime { get { return _currentDateTime; } }
        public void setcurrentDateTime(DateTime value) { _currentDateTime = value; }

        public bool noLoadListIndividusOnStart { get { return _noLoadListIndividusOnStart; } set { _noLoadListIndividusOnStart = value; } }

        public bool neverLoadListIndividusFromServeur { get { return _neverLoadListIndividusFromServeur; } set { _neverLoadListIndividusFromServeur = value; } }

        public bool loadListIndividusOnService { get { return _loadListIndividusOnService; } set { _loadListIndividusOnService = value; } }

        public string loadListIndividusHeures { get { return _loadListIndividusHeures; } set { _loadListIndividusHeures = value; } }
        public bool loadListIndividuFromServeurWithMethodTextFile { get { return _loadListIndividuFromServeurWithMethodTextFile; } set { _loadListIndividuFromServeurWithMethodTextFile = value; } }

        public int logLevel { get { return _logLevel; } set { _logLevel = value; } }

        public bool badgeOublie { get { return _badgeOublie; } set { _badgeOublie = value; } }

        public int badgeOublieDelaiMs { get { return _badgeOublieDelaiMs; } set { _badgeOublieDelaiMs = value; } }

        public bool ticketBadge { get { return _ticketBadge; } set { _ticketBadge = value; } }

        public bool badgeJetable { get { return _badgeJetable; } set { _badgeJetable = value; } }

        public bool buttonForcerRefus { get { return _buttonForcerRefus; } set { _buttonForcerRefus = value; } }

        public bool buttonConfig { get { return _buttonConfig; } set { _buttonConfig = value; } }

        public bool DisplayRestartServeur { get { return _DisplayRestartServeur; } set { _DisplayRestartServeur = value; } }

        public bool buttonOpenRelay { get { return _buttonOpenRelay; } set { _buttonOpenRelay = value; } }

        public bool displayInput1State { get { return _displayInput1State; } set { _displayInput1State = value; } }

        public byte inputEmpecheAcces { get { return _inputEmpecheAcces; } set { _inputEmpecheAcces = value; } }

        public bool inputEmpecheAccesOnHigh { get { return _inputEmpecheAccesOnHigh; } set { _inputEmpecheAccesOnHigh = value; } }

        public string EmpecheAccesMessage
        {
            get { return _EmpecheAccesMessage; }
            set { _EmpecheAccesMessage = value; }
        }

        public bool displayRelayTest { get { return _displayRelayTest; } set { _displayRelayTest = value; } }

        public bool resaDeleteAllowedForNextDay { get { return _resaDeleteAllowedForNextDay; } set { _resaDeleteAllowedForNextDay = value; } }

        public Service service { get { return _service; } set { _service = value; } }

        public Service serviceResaClosed { get { return _serviceResaClosed; } set { _serviceResaClosed = value; } }

        /// <summary>
        /// Returns the fallback service only when all four conditions hold: the main service is
        /// resa_jour, the fallback is not manuel, a window list exists, and resaOpenned reports no
        /// open window at that time. In any other case the main service is returned.
        /// </summary>
        public Service serviceCurrent(DateTime dateheure)
        {
            if (_service == Service.resa_jour
                && _serviceResaClosed != Service.manuel
                && resaJoursList() != null  && !resaJoursList().resaOpenned(dateheure))
                return _serviceResaClosed;
            else
                return _service;
        }

        public bool activeTimerCheckConnexionIfConnected
        {
            get { return _activeTimerCheckConnexionIfConnected; }
            set { _activeTimerCheckConnexionIfConnected = value; }
        }

        public bool activeTimerCheckConnexionIfNotConnected
        {
            get { return _activeTimerCheckConnexionIfNotConnected; }
            set { _activeTimerCheckConnexionIfNotConnected = value; }
        }

        public bool secoursMode
        {
            get { return _secoursMode; }
            set { _secoursMode = value; }
        }


        public bool startInSecoursMode
        {
            get { return _startInSecoursMode; }
            set { _startInSecoursMode = value; }
        }

        public bool secoursOnlyIndivInList
        {
            get { return _secoursOnlyIndivInList; }
            set { _secoursOnlyIndivInList = value; }
        }

        public int secoursNPassageMaxIndividu
        {
            get { return _secoursNPassageMaxIndividu; }
            set { _secoursNPassageMaxIndividu = value; }
        }

        public long deltaToServeurTimeTicks
        {
            get { return _deltaToServeurTimeTicks; }
            set { _deltaToServeurTimeTicks = value; }
        }

        public long deltaToServeurDateTicks
        {
            get { return _deltaToServeurDateTicks; }
            set { _deltaToServeurDateTicks = value; }
        }

        public bool activeTimerCheckConnexionIfSecoursMode
        {
            get { return _activeTimerCheckConnexionIfSecoursMode; }
            set { _activeTimerCheckConnexionIfSecoursMode = value; }
        }

        public bool isBornePreEncaissement
        {
            get { return _isBornePreEncaissement; }
            set { _isBornePreEncaissement = value; }
        }

        /// <summary>
        /// Out-of-range values (below 1500 or above 20000 ms) fall back to 10000 ms.
        /// </summary>
        public int displaySoldesIndividu_ms { get { return _displaySoldesIndividu_ms; } set { if (value < 1500 || value > 20000) _displaySoldesIndividu_ms = 10000; else _displaySoldesIndividu_ms = value; } }

        public string sitesID
        {
            get { return _sitesID; }
            set { _sitesID = value; }
        }

        /// <summary>
        /// Parses the dot-separated site list after trimming. For example, "3.x.7" gives {3, 0, 7},
        /// since an unparsable item becomes 0. A blank string gives an empty array.
        /// </summary>
        public int[] getSitesID()
        {
            if (_sitesID.Trim() == "") return new int[0];

            try
            {
                string[] split = _sitesID.Trim().Split('.');

                int[] siteTab = new int[split.Length];

                for (int j = 0; j < split.Length; j++)
                {
                    try
                    {
                        siteTab[j] = Int32.Parse(split[j]);
                    }
                    catch { siteTab[j] = 0; };
                }

                return siteTab;
            }
            catch { return new int[0]; }
        }

        /// <summary>
        /// Inverse of getSitesID. {3, 7} becomes "3.7", and an empty array clears the list.
        /// </summary>
        public void setSitesID(int[] sites)
        {
            _sitesID = "";
            for (int i = 0; i < sites.Length; i++)
                if (i == 0)
                    _sitesID = _sitesID + sites[i].ToString();
                else
                    _sitesID = _sitesID + "." + sites[i].ToString();
        }


        /// <summary>
        /// Stores the given object itself, so later changes to it are seen here.
        /// </summary>
        public void setResa_jours_list(Resa_jours_list value)
        {
            _resaJoursList = value;
        }

        public Resa_jours_list resaJoursList()
        {
            return _resaJoursList;
        }

        public bool resaForNextRepas
        {
            get { return _resaForNextRepas; }
            set { _resaForNextRepas = value; }
        }

        public bool confirmEachResa
        {
            get { return _confirmEachResa; }
            set { _confirmEachResa = value; }
        }

        public bool closeResaOnValidation
        {
            get { return _closeResaOnValidation; }
            set { _closeResaOnValidation = value; }
        }

        public int afficheurCom
        {
            get { return _afficheurCom; }
            set { _afficheurCom = value; }
        }

        public int serialCommandCom
        {
            get { return _serialCommandCom; }
            set { _serialCommandCom = value; }
        }

        public int printerCom
        {
            get { return _printerCom; }
            set { _printerCom = value; }
        }

        public int printerPaperEnd
        {
            get
            { return _printerPaperEnd; }
            set
            {
                _printerPaperEnd = value;
                // Also sets the static paper-status action, so every assignment, including the one
                // made by XML deserialization, takes effect at once. loadFromFile sets the same
                // static again after reading.
                QUAMERAPaperStatut.blockIfPaperKOCommon = (QUAMERAPaperStatut.PaperKOAction)value;
            }
        }

        public string ticketTitre
        {
            get { return _ticketTitre; }
            set { _ticketTitre = value; }
        }

        public bool printTicketPassage
        {
            get { return _printTicketPassage; }
            set { _printTicketPassage = value; }
        }

        public string printerName
        {
            get { return _printerName; }
            set { _printerName = value; }
        }

        public bool prestationChoisir
        {
            get { return _prestationChoisir; }
            set { _prestationChoisir = value; }
        }

        public string prestationsID
        {
            get { return _prestationsID; }
            set { _prestationsID = value; }
        }

        public string prestationsDes
        {
            get { return _prestationsDes; }
            set { _prestationsDes = value; }
        }

        public bool serveurAction
        {
            get { return _serveurAction; }
            set { _serveurAction = value; }
        }

        public bool buttonClose_show
        {
            get { return _buttonClose_show; }
            set { _buttonClose_show = value; }
        }

        public bool buttonCafetOpen_show
        {
            get { return _buttonCafetOpen_show; }
            set { _buttonCafetOpen_show = value; }
        }


        public bool disconnectAfterEachCall
        {
            get { return _disconnectAfterEachCall; }
            set { _disconnectAfterEachCall = value; }
        }

        /// <summary>
        /// Creates the global badge params only when none exist. It copies the badge model from the
        /// shared static config. It copies the sites only when that config has at least one.
        /// </summary>
        public void loadbadgeParams()
        {
            if (Badge.badgeParams == null)
            {
                Badge.badgeParams = new BadgeParams();
                Badge.badgeParams.modelebadge = config.modelBadge;

                if (config.getSitesID().Length != 0)
                    Badge.badgeParams.sitesID = config.getSitesID();
            }

        }

        #endregion

        #region methodes staics de chargements fichier xml


        public static void loadFromFile()
        {
            loadFromFile(null);
        }

        static string _XMLFilename;
        /// <summary>
        /// Resolves the file to config.xml under the application path, falling back to the relative
        /// name "config.xml" when that file is missing or cannot be checked. It then replaces the
        /// shared instance with the deserialized one. Opening uses FileMode.Open, so a missing file
        /// throws. A failed deserialization leaves config null while the exception propagates, and
        /// the finally block still closes the file. After a load, the photocopie service also loads
        /// its own parameters.
        /// </summary>
        public static void loadFromFile(string v_fileName)
        {
            if (v_fileName == null || v_fileName == "")
                v_fileName = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
            try
            {
                if (!File.Exists(v_fileName)) v_fileName = "config.xml";
            }
            catch
            {
                v_fileName = "config.xml";
            }
            _XMLFilename = v_fileName;

            // Registers BadgeReader so the serializer can handle instances of it that appear in
            // the configuration graph.
            Type[] extraTypes = new Type[1] { typeof(BadgeReader) };
            XmlSerializer xs = new XmlSerializer(typeof(TouchPanelCongig),extraTypes);
            FileStream fs = new FileStream(v_fileName, System.IO.FileMode.Open);
            config = null;
            if (fs != null)
                try
                {
                    XmlTextReader xr = new XmlTextReader(fs);
                    // DTDs are refused, so a document containing one fails to load instead of
                    // being processed.
                    xr.DtdProcessing = DtdProcessing.Prohibit;
                    config = (TouchPanelCongig)xs.Deserialize(xr);
                    // Publishes the loaded port to the socket layer right after the read.
                    SocketsParam.serverPort = config.serverPort;
                }
                finally
                {
                    fs.Close();
                }
            if (config.service == Service.photocopie)
            {
                config.photocopieParams = new PhotocopieParams();
                config.photocopieParams.loadConfig();
            }

            QUAMERAPaperStatut.blockIfPaperKOCommon = (QUAMERAPaperStatut.PaperKOAction)config.printerPaperEnd;
        }

        public static string XMLFilename { get { return _XMLFilename; } }
        #endregion

        #region methodes sattics de sauvegarde fichier xml

        public static void saveToFile()
        {
            saveToFile(null, true);
        }

        public static void saveToFile(bool makeACopyOfPreviousFile)
        {
            saveToFile(null, makeACopyOfPreviousFile);
        }

        /// <summary>
        /// Saves this instance on a new thread and returns without waiting for the write to finish.
        /// </summary>
        public void saveToFileAsynch()
        {
            System.Threading.Thread saveThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.saveThisToFile));
            saveThread.Start();
        }

        /// <summary>
        /// Writes this instance to config.xml under the application path. The document goes to
        /// "&lt;path&gt;.temp.xml" first and is copied over the target only after it is complete,
        /// so a serialization error leaves the previous file intact. No backup copy is made here.
        /// </summary>
        public void saveThisToFile()
	{
			string filePath = "";
            filePath = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
	        _XMLFilename = filePath;
            Type[] extraTypes = new Type[1] { typeof(BadgeReader) };
            XmlSerializer xs = new XmlSerializer(typeof(TouchPanelCongig),extraTypes);

            string tmpFileName = filePath + ".temp.xml";
            System.IO.TextWriter writer = new StreamWriter(tmpFileName);
            xs.Serialize(writer, this);
            writer.Close();
            System.IO.File.Copy(tmpFileName, filePath, true);
            System.IO.File.Delete(tmpFileName);

            if (photocopieParams != null)
                photocopieParams.saveConfig();
	}

        /// <summary>
        /// Writes the shared static config to config.xml under the application path. When asked, it
        /// first keeps a timestamped copy of the previous file. It then uses the same
        /// temporary-file-then-copy sequence as saveThisToFile, and afterwards saves the photocopie
        /// parameters when present.
        /// </summary>
        public static void saveToFile(string v_fileName, bool makeACopyOfPreviousFile)
        {
                v_fileName = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
            _XMLFilename = v_fileName;
            if (makeACopyOfPreviousFile)
                save_a_copy_of_XMLFile();

            Type[] extraTypes = new Type[1] { typeof(BadgeReader) };
            XmlSerializer xs = new XmlSerializer(typeof(TouchPanelCongig), extraTypes);

            string tmpFileName = v_fileName + ".temp.xml";
            System.IO.TextWriter writer = new StreamWriter(tmpFileName);
            xs.Serialize(writer, TouchPanelCongig.config);
            writer.Close();
            System.IO.File.Copy(tmpFileName, v_fileName, true);
            System.IO.File.Delete(tmpFileName);

            if (TouchPanelCongig.config.photocopieParams != null)
                TouchPanelCongig.config.photocopieParams.saveConfig();

        }

        /// <summary>
        /// Copies the current file into a save.config folder beside it, named with the pattern
        /// config.dd.MM.yy_HH.mm.xml. File.Copy does not overwrite, so a second backup within the
        /// same minute fails and returns false. It also returns true when there is no file to copy.
        /// saveToFile ignores the result and saves anyway.
        /// </summary>
        public static bool save_a_copy_of_XMLFile()
        {
            try
            {
                if (File.Exists(TouchPanelCongig.XMLFilename))
                {
                    string dirName = Path.GetDirectoryName(TouchPanelCongig.XMLFilename) + "\\save.config";

                    if (!Directory.Exists(dirName))
                        Directory.CreateDirectory(dirName);

                    File.Copy(TouchPanelCongig.XMLFilename, Path.GetDirectoryName(TouchPanelCongig.XMLFilename) + "\\save.config\\config." + DateTime.Now.ToString("dd.MM.yy_HH.mm") + ".xml");
                }
                return true;
            }
            catch { return false; }
        }

        #endregion

        #region serialisation binaire
        /// <summary>
        /// Leaves the stream open and flushes the writer so all bytes reach the stream before
        /// returning.
        /// </summary>
        public void Serialize(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);

            Serialize(writer);
            writer.Flush();
        }
        /// <summary>
        /// The write order is the wire format. Deserialize must read the same fields in the same
        /// order and with the same sizes, such as byte casts for the enums and Int32 for both COM
        /// reader and handkey ports. Any reordering or type change breaks every reader of the
        /// stream. Strings carry BinaryWriter's length prefix.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(_versionSerialisation);
            writer.Write(_readerID);
            writer.Write((byte)_serverAccesType);
            writer.Write(_serverIP);
            writer.Write(_comNumberServerAcces);

            writer.Write(_badgeConfig);
            writer.Write(_badgeForcerRefus);
            writer.Write(_badgeManual);
            writer.Write((byte)_commandRelayType);
            writer.Write(_comNumberRelay);
            writer.Write(_openRelayDelay_ms);
            writer.Write(_comNumberSerialBadgeReader);
            writer.Write(_displayMsgAccesDelay_ms);
            writer.Write(_displaySolde);
            writer.Write(_displaySoldeStudents);
            writer.Write(_forcerRefusDelay_ms);
            writer.Write(_keyboardReaderEndChar);
            writer.Write(_keyboardReaderStartChar);
            writer.Write(_serialReaderEndChar);
            writer.Write((byte)_serialReaderType);
            writer.Write(_lastListIndividuMAJ_OnServeur_Ticks);
            writer.Write(_DoMAJConfig);
            writer.Write(_version);
            writer.Write(_currentDateTime.Ticks);

            if (_versionSerialisation > 0)
            {

                writer.Write(complement);

                writer.Write(_timeout_checkAcces_ms);

                writer.Write(_showDivision);
                writer.Write(_showMessage);
                writer.Write(_showMessageDelayMs);
                writer.Write(_showValiderFermer);

                writer.Write(_loadListIndividusOnService);
                writer.Write(_loadListIndividusHeures);
                writer.Write(_comNumberCompteur);
                writer.Write(_noLoadListIndividusOnStart);

            }

            if (_versionSerialisation > 2)
            {
                writer.Write(_comNumberHandkey);

            }
            if (_versionSerialisation > 3)
            {
                writer.Write(_serialReaderSpeed);
            }

            if (_versionSerialisation > 4)
            {
                byte b = (byte)_service;
                writer.Write(b);

                // An Int32 marker precedes the optional resa-day list: 1 when the list follows and
                // 0 otherwise. The list is sent only for the resa_jour service when it is
                // non-empty.
                if (_service == Service.resa_jour && resaJoursList() != null && resaJoursList().list.Count > 0)
                {
                    writer.Write(1);
                    resaJoursList().Serialize(writer);
                }
                else
                    writer.Write(0);
            }

            if (_versionSerialisation > 5)
            {
                byte b = (byte)_serviceResaClosed;
                writer.Write(b);

            }
        }
        public void Deserialize(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            Deserialize(reader);
        }
        /// <summary>
        /// Adopts the version read from the stream, so reserializing this object writes the same
        /// layout it received. Fields of blocks that the version does not contain keep their
        /// current values. Assigning complement runs setComplement and so updates the extra
        /// settings.
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            _versionSerialisation = reader.ReadInt32();
            _readerID = reader.ReadInt32();
            _serverAccesType = (ServerAccesType)reader.ReadByte();
            _serverIP = reader.ReadString();
            _comNumberServerAcces = reader.ReadByte();

            _badgeConfig = reader.ReadString();
            _badgeForcerRefus = reader.ReadString();
            _badgeManual = reader.ReadString();
            _commandRelayType = (CommandRelayType)reader.ReadByte();
            _comNumberRelay = reader.ReadByte();
            _openRelayDelay_ms = reader.ReadInt32();
            _comNumberSerialBadgeReader = reader.ReadInt32();
            _displayMsgAccesDelay_ms = reader.ReadInt32();
            _displaySolde = reader.ReadBoolean();
            _displaySoldeStudents = reader.ReadBoolean();
            _forcerRefusDelay_ms = reader.ReadInt32();
            _keyboardReaderEndChar = reader.ReadByte();
            _keyboardReaderStartChar = reader.ReadByte();
            _serialReaderEndChar = reader.ReadByte();
            _serialReaderType = (BadgeReaderType)reader.ReadByte();
            _lastListIndividuMAJ_OnServeur_Ticks = reader.ReadInt64();
            _DoMAJConfig = reader.ReadBoolean();
            _version = reader.ReadString();
            _currentDateTime = new DateTime(reader.ReadInt64());

            if (_versionSerialisation > 0)
            {
                complement = reader.ReadString();
                _timeout_checkAcces_ms = reader.ReadInt32();
                _showDivision = reader.ReadBoolean();
                _showMessage = reader.ReadBoolean();
                _showMessageDelayMs = reader.ReadInt32();
                _showValiderFermer = reader.ReadBoolean();
                _loadListIndividusOnService = reader.ReadBoolean();
                _loadListIndividusHeures = reader.ReadString();
                _comNumberCompteur = reader.ReadByte();
                _noLoadListIndividusOnStart = reader.ReadBoolean();
            }

            if (_versionSerialisation > 2)
            {
                _comNumberHandkey = reader.ReadInt32();
            }

            if (_versionSerialisation > 3)
            {
                _serialReaderSpeed = reader.ReadInt32();
            }

            if (_versionSerialisation > 4)
            {
                byte b = reader.ReadByte();
                service = (Service)b;

                // The resa-day list is replaced only when the marker is 1. With 0, any list
                // already held stays in place.
                if (reader.ReadInt32() == 1)
                {
                    setResa_jours_list(new Resa_jours_list());
                    resaJoursList().Deserialize(reader);
                }

            }

            if (_versionSerialisation > 5)
            {
                byte b = reader.ReadByte();
                _serviceResaClosed = (Service)b;
            }
        }
        #endregion
        #region help proportties

        /// <summary>
        /// The getters expose help text in the XML file. XmlSerializer only writes public
        /// read/write properties, so these need a setter, but the empty setters mean an edited
        /// value in the file is ignored on load.
        /// </summary>
        public string help_serverAccesType_values
        {
            get
            { return _help_serverAccesType_values; }
            set { }
        }
        public string help_commandRelayType_values
        {
            get
            { return _help_commandRelayType_values; }
            set { }
        }
        public string help_readerType_values
        {
            get { return _help_readerType_values; }
            set { }
        }
        public string help_ModeleBadge
        {
            get { return _help_ModeleBadge; }
            set { _help_ModeleBadge = value; }
        }
        #endregion
        
        #region fonctions statiques

        /// <summary>
        /// Paths are built with backslash separators under the application directory.
        /// </summary>
        public string getPhotosPath()
        {
            return getApplicationPath() + "\\photo";
        }
        public string getPhotosPathOld()
        {
            return getApplicationPath() + "\\photos";
        }
        public string getListIndividuFileName()
        {
            return getApplicationPath() + "\\listIndividus.obj";
        }

        public static string getApplicationPath()
        {
            return QUAMERAFileNameFunctions.GetApplicationPath();
        }

        /// <summary>
        /// Avoids a doubled separator. For example, "x.obj" and "\x.obj" both give
        /// "&lt;app&gt;\x.obj", and an empty or null value returns the application path itself.
        /// </summary>
        public static string addToApplicationPath(string value)
        {
            if (value == null || value == "") return getApplicationPath();

            if (value[0] == '\\' || value[0] == '/')
                return getApplicationPath() + value;
            else
                return getApplicationPath() + "\\" + value;
        }

        /// <summary>
        /// True when getWinCEVersion reports the standard version.
        /// </summary>
        public static bool isModelDalranor() { return RalteVanFunctions.getWinCEVersion() == WinCEVersion.standard; }

        #endregion

        #region *** STUDENTS ***

        public bool displaySolde { get { return _displaySolde; } set { _displaySolde = value; } }
        public bool displaySoldeNRepasSeulForStudents { get { return _displaySoldeNRepasSeulForStudents; } set { _displaySoldeNRepasSeulForStudents = value; } }
        public bool displaySoldeStudents { get { return _displaySoldeStudents; } set { _displaySoldeStudents = value; } }

        #endregion

        

    }

}
