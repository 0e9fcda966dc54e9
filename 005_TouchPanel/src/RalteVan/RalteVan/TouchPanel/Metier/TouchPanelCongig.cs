/*
 * Holds the touch panel's runtime configuration: reader identifiers, serial port numbers, relay
 * and input settings, badge word lists, display delays, reservation days and the current service.
 * The static config property exposes one shared instance, created on demand; loadFromFile replaces
 * it from an XML file and the saveToFile overloads write it back through a temporary file.
 * loadFromBase fills an instance from the LECTEUR_TOUCHPANEL, LECTEUR, RESA_JOURS and PARAM_RESA
 * tables and resets DO_MAJ_CONFIG, while saveToBase writes a subset back. Serialize and
 * Deserialize exchange a versioned binary subset, with extra key/value pairs packed into the
 * complement string, and MAJFromServeur merges a received instance into this one, reporting
 * whether service or site settings changed. getbadgeReaders turns the port settings into reader
 * objects.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using CodePPC.General;
namespace MIVENIX
{
	/// <summary>
	/// Description résumée de TouchPanelCongig.
	/// </summary>
	public class TouchPanelCongig : QUAMERA.SerializableQUAMERA
	{
		/// <summary>
		/// Reader identifiers per port; a non-zero COM1 value replaces readerID in reader1ID, and
		/// getbadgeReaders assigns the COM1 to COM4 values to the readers it builds when they are
		/// non-zero.
		/// </summary>
		int _readerID_USB=0;
		int _readerID_COM1=0;
		int _readerID_COM2=0;
		public int readerID_COM3=0;
		public int readerID_COM4=0;
		/// <summary>
		/// Starts at the static _versionClass value (6); it selects which optional blocks Serialize
		/// writes, and Deserialize overwrites it with the version read from the stream.
		/// </summary>
		int _versionSerialisation=_versionClass;
		/// <summary>
		/// Sent in the binary stream and written to the version column of LECTEUR_TOUCHPANEL by
		/// saveToBase; the public version property is read-only.
		/// </summary>
		string _version="1266";// to add after any new touchpanel release
		/// <summary>
		/// Initial value of _serverPort; loadFromFile copies the loaded serverPort into
		/// SocketsParam.serverPort.
		/// </summary>
		public const int serverPort_defaut=4555;
		public const string BADGE_Manual_defaut = "314159";
		public const string BADGE_prox_Manual_defaut = "314159";
		public const string BADGE_prox_forcerRefus_defaut_9 = "0A00099921";
		public const string BADGE_codebarre_forcerRefus_9 = "000009999923";

		public const string BADGE_forcerRefus_std = "314159";
		public const string BADGE_codebarre_forcerRefus_std = "314159";
		public const string BADGE_prox_forcerRefus_defaut_std = "314159";

		/// <summary>
		/// Semicolon-separated form that the getBadge...List methods split on ';'; this list is the
		/// initial value of _badgeForcerRefus, so each of its entries forces a refusal until
		/// another list is loaded.
		/// </summary>
		public const string Badge_forcerRefus_list_defaut = "314159;000009999923;0A00099921";
		
		/// <summary>
		/// Initial value of _badgeConfig, the list checked by isBadgeConfig.
		/// </summary>
		private const string _badgeJokerConfig = "314160";
		public const string BADGE_config_defaut = "314160";
		public const string BADGE_codebarre_config_defaut = "314160";
		public const string BADGE_prox_config_defaut = "314160";

		/// <summary>
		/// Backing field of the static config property; it stays null until the first read of
		/// config or a successful loadFromFile.
		/// </summary>
		static TouchPanelCongig _config=null;
		#region attributs

		int _readerID=0;

		/// <summary>
		/// How the panel reaches its server, with the IP and port used for the ip type and a COM
		/// number for the serial type; the valid names are listed in _help_serverAccesType_values.
		/// </summary>
		ServerAccesType _serverAccesType;
		string _serverIP="127.0.0.1";
		int _serverPort=serverPort_defaut;
		byte _comNumberServerAcces;

		/// <summary>
		/// Comma-separated reader identifiers; on the client side getComplement rebuilds it from
		/// reader1ID and reader2ID, and setComplement overwrites it from the "readersID" key.
		/// </summary>
		public string readersIDList="";

		/// <summary>
		/// Serial ports of up to four badge readers, where 0 means no reader; getbadgeReaders may
		/// set the first two to 1 and 2 when a COM1 or COM2 reader id is configured without a port.
		/// </summary>
		int _comNumberSerialBadgeReader=0;
		int _comNumberSerialBadgeReader2=0;
		public int comNumberSerialBadgeReader3=0;
		public int comNumberSerialBadgeReader4=0;

		/// <summary>
		/// Same value as the (byte)'\r' that setDefaultValues assigns; it ends each badge read on
		/// the first serial reader and, by default, on the others.
		/// </summary>
		byte _serialReaderEndChar=13;

		int _comNumberHandkey=0;

		/// <summary>
		/// For the second reader, an unknown type, a zero speed or a zero end char all fall back to
		/// the first reader's setting in getbadgeReaders.
		/// </summary>
		BadgeReaderType _serialReaderType;
		BadgeReaderType _serialReader2Type;
		int _serialReader2Speed = 0;

		int _serialReaderSpeed;

		byte _serialReader2EndChar = 0;

		ModeleBadge _modelBadge;

		CommandRelayType _commandRelayType;
		/// <summary>
		/// Relay port numbers and opening durations per relay; only the first relay's port and
		/// delay go through loadFromBase, saveToBase and the binary stream.
		/// </summary>
		byte _comNumberRelay=1;
		byte _comNumberRelay2=0;
		public byte comNumberRelay3=0;
		public byte comNumberRelay4=0;
		byte _inputRelay1;
		int _openRelayDelay_ms=500;
		int _openRelay2Delay_ms=500;
		public int openRelay3Delay_ms=500;
		public int openRelay4Delay_ms=500;
		byte _inputRelay2;
		int _openRelayDelayInput2_ms;
		/// <summary>
		/// Contact level that means "open": 1 for normally open (rising edge), 0 for normally
		/// closed, as described on inputEtatRelay.
		/// </summary>
		byte _inputEtatRelay=1;

		int _openRelayDelayInput1_ms;
		
		byte _relay1_lecteurID=0;
		byte _relay2_lecteurID=0;
		public byte relay3_lecteurID=0;
		public byte relay4_lecteurID=0;

		byte _inputLecteur1;
		byte _inputLecteur2;

		byte _comNumberCompteur;
		bool _modeCompteur;

		/// <summary>
		/// Matches the 4000 ms fallback that the displayMsgAccesDelay_ms setter applies to
		/// out-of-range values.
		/// </summary>
		int _displayMsgAccesDelay_ms=4000;
		string _mainMessageWait="";
		int _forcerRefusDelay_ms=5000;
		bool _useCheckBadgeValidOnTouchPanel=true;

		/// <summary>
		/// End marker for badges typed through the keyboard reader; setDefaultValues restores the
		/// same '$'.
		/// </summary>
		byte _keyboardReaderEndChar=(byte)'$';
		byte _keyboardReaderStartChar;
		byte _maxBadgeLenght;

		/// <summary>
		/// Semicolon-separated badge word lists for manual opening, configuration and forced
		/// refusal, each matched entry by entry through isThisBadgeCodeBarreOrProx.
		/// </summary>
		string _badgeManual=BADGE_Manual_defaut;
		string _badgeConfig=_badgeJokerConfig;
		string _badgeForcerRefus=Badge_forcerRefus_list_defaut;

		bool _checkActionToDoInterval_ms=true;
		int _ckeckCountPassageInterval_ms;


		/// <summary>
		/// Ticks of the server's last badge list update; loadFromBase sets it to 0 when the value
		/// cannot be read.
		/// </summary>
		long _lastListIndividuMAJ_OnServeur_Ticks;
		int _showMessageDelayMs=3000;
		bool _displayTotalPassagesOnService=true;
		/// <summary>
		/// Reservation horizon; when _resaNJours is above 0, the resaNWeeks getter derives weeks
		/// from it and ignores _resaNWeeks.
		/// </summary>
		int _resaNWeeks=2;
		int _resaNJours=14;
		int _resaNJoursAvant=5;
		/// <summary>
		/// Loaded from DO_MAJ_CONFIG; in MAJFromServeur, the received instance's flag decides
		/// whether the hardware and display settings are copied.
		/// </summary>
		bool _DoMAJConfig;
		bool _showDivision;
		bool _showMessage;
		bool _showValiderFermer;
		byte _phidgetInitComNumberRelay;
		bool _passageManuelInactif;
		bool _compteurLecteurSeul;
		bool _showLogForm;
		bool _dupliqueurAffichage;
		bool _borneConsultation;
		bool _borneEnrollement;
		/// <summary>
		/// The timeout_checkAcces_ms setter raises values from 1 to 3999 to 4000, and a value of 0
		/// makes every timeout_* method return 0.
		/// </summary>
		int _timeout_checkAcces_ms=10000;


		/// <summary>
		/// heures dans la journée ou on va aller chercher la liste des individus avec l'heur au lieu de la date
		/// </summary>
		private string _loadListIndividusHeures="";
		/// <summary>
		/// permet de gerer les heure d'ouverture des plateaux en fonction du jour de la semaine en entrée
		/// </summary>
		public AccesHebdoLecteurList heuresLecteurOpenOnInput;

		bool _noLoadListIndividusOnStart=false;
		bool _neverLoadListIndividusFromServeur=false;
		bool _loadListIndividusOnService;
		bool _loadListIndividuFromServeurWithMethodTextFile;
		public bool loadFichierBadgesfromServeur;
		int _logLevel;

		/// <summary>
		/// Set on construction and sent as ticks in the binary stream; MAJFromServeur hands the
		/// received value to ServeurDateTime.initFromServeurConfig.
		/// </summary>
		DateTime _currentDateTime=DateTime.Now;
		
		bool _badgeOublie;
		int _badgeOublieDelaiMs=15000;
		bool _ticketBadge;

		bool _badgeJetable;
		bool _buttonForcerRefus;
		bool _buttonConfig;

		bool _DisplayRestartServeur;
        bool _buttonOpenRelay;
		bool _displayInput1State;
		byte _inputEmpecheAcces;
		bool _inputEmpecheAccesOnHigh;
		string _EmpecheAccesMessage="Plus de plateaux";

		bool _displayRelayTest;
		bool _resaDeleteAllowedForNextDay;

		/// <summary>
		/// Active service, and for a reservation panel the service used outside reservation hours
		/// (see serviceCurrent); C_NoService means no such replacement.
		/// </summary>
		Service _service = Service.C_Restauration;
		Service _serviceResaClosed=Service.C_NoService;
		bool _activeTimerCheckConnexionIfConnected=false;
		bool _activeTimerCheckConnexionIfNotConnected=true;
		bool _activeTimerCheckConnexionIfSecoursMode = true;
		string _IPAdress;

		/// <summary>
		/// The flag starts false on every new instance; startInSecoursMode is the separate setting
		/// that says whether the panel starts in that mode.
		/// </summary>
		[NonSerialized]
		bool _secoursMode=false;
		bool _startInSecoursMode;
		private bool _secoursOnlyIndivInList=true;
		private int _secoursNPassageMaxIndividu=0;
		/// <summary>
		/// Tick offsets to the server clock, the date offset being kept apart because of daylight
		/// saving changes, as the comment says.
		/// </summary>
		private long _deltaToServeurTimeTicks=0;
		private long _deltaToServeurDateTicks=0; //a cause du changement d'heure

		int _displaySoldesIndividu_ms=10000;

		/// <summary>
		/// Dot-separated site numbers, for example "3.7", converted by getSitesID and setSitesID.
		/// </summary>
		string _sitesID="";
		bool _isBornePreEncaissement=false;
		/// <summary>
		/// Created and loaded by loadFromFile only when the service is C_Photocopie, and saved by
		/// the saveToFile overloads when present.
		/// </summary>
		[NonSerialized]
		public PhotocopieParams photocopieParams;

		bool _resaForNextRepas=true;
		[NonSerialized]
		Resa_jours_list _resaJoursList;
		bool _confirmEachResa=false;
		bool _closeResaOnValidation=false;

		int _afficheurCom=0;
		int _serialCommandCom=0;
		/// <summary>
		/// printerPaperEnd is also pushed into QUAMERAPaperStatut.blockIfPaperKOCommon by its
		/// setter and by loadFromFile.
		/// </summary>
		int _printerCom=0;
		int _printerPaperEnd=0;
		string _ticketTitre;
		bool _printTicketPassage=false;
		string _printerName = "";

		bool _prestationChoisir=false;
		string _prestationsID = "";
		string _prestationsDes = "";

		bool _serveurAction=false;

		bool _buttonClose_show=false;
		bool _buttonCafetOpen_show=false;

		/// <summary>
		/// The setter of disconnectAfterEachCall copies the value into the static
		/// ClientSocket.disconnectAfterEachCall, so the flag affects every socket client.
		/// </summary>
		bool _disconnectAfterEachCall=false;

		public ModeleTouchPanel modeleTouchPanel;

		bool _displaySolde=true;
		bool _displaySoldeNRepasSeulForStudents=true;
		bool _displaySoldeStudents=true;
		#endregion
		/// <summary>
		/// Help texts exposed as properties; the setters of the first three discard their values,
		/// so a loaded file cannot change them.
		/// </summary>
		string _help_serverAccesType_values="ip,serial,inside,demo";
		string _help_commandRelayType_values="serial,phidget";
		string _help_readerType_values="unknown, barcode, prox, proxMyFare, prox_bi_techno ";
		string _help_ModeleBadge="";
		/// <summary>
		/// Parameterless constructor, as XmlSerializer needs it; the object keeps field initializer
		/// values, not those of setDefaultValues.
		/// </summary>
		public TouchPanelCongig()
		{
			_currentDateTime=System.DateTime.Now;
		}
		/// <summary>
		/// Lets the caller choose which optional blocks Serialize writes; every other field keeps
		/// its initializer value.
		/// </summary>
		public TouchPanelCongig(int v_versionClass)
		{
			setVersionSerialisation(v_versionClass);
		}
		public void setVersionSerialisation(int value)
		{
			this._versionSerialisation=value;
		}
		public int getVersionSerialisation()
		{
			return this._versionSerialisation;
		}
		public string version
		{
			get
			{
				return this._version;
			}
		}
		/// <summary>
		/// Reading config creates a default instance on first use if none is set; assigning null
		/// makes the next read create a fresh default instance.
		/// </summary>
		public static TouchPanelCongig config
		{
			get
			{
				if (_config==null)
					_config=new TouchPanelCongig();
				return _config;
			}
			set
			{
				_config=value;
			}
		}
		#region serialisation 
		// rempli this à partir des parametres dans la table LECTEUR_TOUCHPANEL
		/// <summary>
		/// lit les paramètres du lecteur dans la base
		/// </summary>
		public void loadFromBase(int v_readerID,QUAMERA.DMISQLInterface SQL)
		{
			DataRow r=null;
			DataTable table=null;

			// Each column is copied only when it is not DBNull, so null columns keep the current
			// values; the (int) casts expect integer columns. Values pass through the property
			// setters, so clamps apply: a stored displayMsgAccesDelay_ms of 500 becomes 4000.
			table=SQL.Select("select * from LECTEUR_TOUCHPANEL where id="+v_readerID.ToString());
			if ((table!=null)&&(table.Rows.Count>0))
			{
				r=table.Rows[0];
				if (!r.IsNull("id"))
					readerID=(int)r["id"];

				if (r["serverAccesType"]!=System.DBNull.Value)
					serverAccesType=(ServerAccesType)((int)r["serverAccesType"]);

				if (r["comNumberSerialBadgeReader"]!=System.DBNull.Value)
					comNumberSerialBadgeReader=(int)r["comNumberSerialBadgeReader"];

				if (r["serialReaderType"]!=System.DBNull.Value)
					serialReaderType=(BadgeReaderType)((int)r["serialReaderType"]);

				// The try blocks around serialReaderSpeed and comNumberHandKey discard errors, so
				// a missing column or a bad cast leaves the value unchanged instead of stopping
				// the load.
				try{
				if (r["serialReaderSpeed"]!=System.DBNull.Value)
					serialReaderSpeed=(int)r["serialReaderSpeed"];
				}catch{}

				if (r["serialReaderEndChar"]!=System.DBNull.Value)
					serialReaderEndChar=System.Convert.ToByte((int)r["serialReaderEndChar"]);

				if (r["commandRelayType"]!=System.DBNull.Value)
					commandRelayType=(CommandRelayType)((int)r["commandRelayType"]);

				// Convert.ToByte throws OverflowException above 255; outside the try blocks that
				// exception leaves loadFromBase with the remaining columns unread.
				if (r["comNumberRelay"]!=System.DBNull.Value)
					comNumberRelay=System.Convert.ToByte((int)r["comNumberRelay"]);
				try{	
					if (r["comNumberHandKey"]!=System.DBNull.Value)
						comNumberHandkey=System.Convert.ToByte((int)r["comNumberHandKey"]);
				}catch{}
				if (r["openRelayDelay_ms"]!=System.DBNull.Value)
					openRelayDelay_ms=(int)r["openRelayDelay_ms"];

				if (r["displayMsgAccesDelay_ms"]!=System.DBNull.Value)
					displayMsgAccesDelay_ms=(int)r["displayMsgAccesDelay_ms"];

				if (r["forcerRefusDelay_ms"]!=System.DBNull.Value)
					forcerRefusDelay_ms=(int)r["forcerRefusDelay_ms"];

				if (r["keyboardReaderEndChar"]!=System.DBNull.Value)
					keyboardReaderEndChar=System.Convert.ToByte((int)r["keyboardReaderEndChar"]);

				if (r["DO_MAJ_CONFIG"]!=System.DBNull.Value)
					DoMAJConfig=((int)r["DO_MAJ_CONFIG"]==1);

                if (r["timeout_checkAcces_ms"]!=System.DBNull.Value)
                    timeout_checkAcces_ms=(int)r["timeout_checkAcces_ms"];

                if (r["COMNUMBERCOMPTEUR"]!=System.DBNull.Value)
					comNumberCompteur=System.Convert.ToByte((int)r["COMNUMBERCOMPTEUR"]);

				if (r["MAXBADGELENGHT"]!=System.DBNull.Value)
					maxBadgeLenght=System.Convert.ToByte((int)r["MAXBADGELENGHT"]);
				// BADGECONFIG is stored comma-separated and turned into the ';' form that
				// getBadgeConfigList splits, for example "A,B" becomes "A;B"; saveToBase does the
				// reverse.
				if (r["BADGECONFIG"]!=System.DBNull.Value)
					badgeConfig=r["BADGECONFIG"].ToString().Replace(',',';');
				if (r["SHOWDIVISION"]!=System.DBNull.Value)
					showDivision=((int)r["SHOWDIVISION"]==1);
				if (r["SHOWMESSAGE"]!=System.DBNull.Value)
					showMessage=((int)r["SHOWMESSAGE"]==1);
				if (r["SHOWMESSAGE_DELAY_MS"]!=System.DBNull.Value)
					showMessageDelayMs=(int)r["SHOWMESSAGE_DELAY_MS"];
				if (r["SHOW_VALIDER_FERMER"]!=System.DBNull.Value)
					showValiderFermer=((int)r["SHOW_VALIDER_FERMER"]==1);
				if (r["NO_LOAD_INDIVIDU_ONSTART"]!=System.DBNull.Value)
					noLoadListIndividusOnStart=((int)r["NO_LOAD_INDIVIDU_ONSTART"]==1);
				if (r["LOAD_INDIVIDU_ONSERVICE"]!=System.DBNull.Value)
					loadListIndividusOnService=((int)r["LOAD_INDIVIDU_ONSERVICE"]==1);
			}
			// met à jour le DO_MAJ_CONFIG en base
			// il ne sera pas True la prochaine fois
			try
			{
				// Runs even when no row was found, and errors are ignored; afterwards
				// DoMAJConfigFromBase returns false until the column is set to 1 again.
				SQL.Exec("update LECTEUR_TOUCHPANEL set DO_MAJ_CONFIG=0 where id="+v_readerID.ToString());
			}
			catch{}

			try
			{
				// Any failure, such as no row, a null value or a non-DateTime result, leaves the
				// ticks at 0.
				DateTime t=(DateTime)SQL.SelectValue("select LAST_MAJ_BADGE from MAJ_INDIVIDU");
				lastListIndividuMAJ_OnServeur_Ticks=t.Ticks;
			}
			catch
			{
				lastListIndividuMAJ_OnServeur_Ticks=0;
			}
			try
			{
				// The shared value from the LECTEUR row with id 0 is the default; the panel's own
				// LECTEUR row may override it below.
				displaySoldeNRepasSeulForStudents=SQL.SelectInt("select DISPLAYSOLDE_NREPASSEUL from LECTEUR where id = 0")==1;
			}
			catch{}
			table=SQL.Select("select * from LECTEUR where id="+v_readerID.ToString());
			if ((table!=null)&&(table.Rows.Count>0))
			{
				r=table.Rows[0];
				if (!r.IsNull("service"))
					this._service=(Service)((int)r["service"]);
				
				// The current value is passed as fallback, so the shared default stays when the
				// panel's row gives nothing.
				displaySoldeNRepasSeulForStudents=QUAMERA.QUAMERADataRow.getbool_ifNotNullAndExists(r,"DISPLAYSOLDE_NREPASSEUL",displaySoldeNRepasSeulForStudents);
				// Only a reservation panel loads its closed-hours service and its reservation day
				// list.
				if (this._service==Service.C_Reservation)
				{
					if (!r.IsNull("SERVICE_HORS_RESA"))
						this._serviceResaClosed=(Service)((int)r["SERVICE_HORS_RESA"]);
					else
						this._serviceResaClosed=Service.C_NoService;
					// Rows for this reader and rows with a null lecteur, both ending up in one
					// list ordered by debut; rows missing debut, fin or jour_reserver are skipped
					// by the query.
					table=SQL.Select("select * from RESA_JOURS where (lecteur = "+v_readerID.ToString()+" or lecteur is null) and (debut is not null) and (fin is not null) and (jour_reserver is not null) order by debut");
					// A new list replaces the old one only when rows exist; with no rows, the loop
					// adds nothing and any previous list stays.
					if (table.Rows.Count>0)
					{
						this.setResa_jours_list(new MIVENIX.Resa_jours_list());
					}
					foreach(DataRow rr in table.Rows)
					{
						Resa_jours_list.Item i=new Resa_jours_list.Item();
						i.jour_reserver=(byte) ((int)rr["jour_reserver"]);
						i.debut=(DateTime)rr["debut"];
						i.fin=(DateTime)rr["fin"];
						if (!rr.IsNull("prestation"))
							i.prestation=(int)rr["prestation"];
						if (!rr.IsNull("lecteur"))
							i.lecteur=(int)rr["lecteur"];
						this.resaJoursList().list.Add(i);
					}
					
				}
			}
			// Follows the global badge parameters; a missing or failing Badge.badgeParams turns
			// the check off.
			try
			{
				this.useCheckBadgeValidOnTouchPanel=(Badge.badgeParams!=null)&&Badge.badgeParams.checkBadgeValidOnTouchPanel;
			}
			catch{this.useCheckBadgeValidOnTouchPanel=false;}

			if (Badge.badgeParams!=null)
				setSitesID(Badge.badgeParams.sitesID);
			try
			{
				// N_JOURS_AVANT is always copied, but N_JOURS_APRES only when above 0, so 0 keeps
				// the current day count; any error here is ignored.
				table=SQL.Select("select * from PARAM_RESA");
				if ((table!=null)&&(table.Rows.Count>0))
				{
					r=table.Rows[0];
					this._resaNJoursAvant=QUAMERA.QUAMERADataRow.getInt(r,"N_JOURS_AVANT");
					if (QUAMERA.QUAMERADataRow.getInt(r,"N_JOURS_APRES")>0)
						this._resaNJours=QUAMERA.QUAMERADataRow.getInt(r,"N_JOURS_APRES");
				}
			}
			catch{}
		}
		/// <summary>
		/// sauvegarde les paramètres en base
		/// </summary>
		public void saveToBase(QUAMERA.DMISQLInterface SQL)
		{
			// Reader id 0 is never saved.
			if (this._readerID==0)
				return;
			// Creates the LECTEUR row (designation "TouchPanel <id>", SERVICE 1) and then the
			// LECTEUR_TOUCHPANEL row when missing, so the update below always has a row to change.
			if (SQL.SelectInt("select count(*) from LECTEUR where id="+this._readerID.ToString())==0)
			{
				SQL.Exec(@"insert into LECTEUR (ID,DESIGNATION,SERVICE) values ("+this._readerID.ToString()+","+QUAMERA.QUAMERAString.addQuotes(@"TouchPanel "+this._readerID.ToString())+",1)");
			}
			if (SQL.SelectInt("select count(*) from LECTEUR_TOUCHPANEL where id="+this._readerID.ToString())==0)
			{
				SQL.Exec(@"insert into LECTEUR_TOUCHPANEL (ID) values ("+this._readerID.ToString()+@")");
			}
			// One statement updates every column; the first assignment is written without
			// FormatFieldName because that helper prefixes a comma. Booleans become integers
			// through boolToInt, and the badge list goes back to commas.
			SQL.Exec(	
				"update LECTEUR_TOUCHPANEL set "
				+QUAMERA.QUAMERAString.addGuillemets("SERVERACCESTYPE").ToUpper()+" = "+((int)this.serverAccesType).ToString()
				+FormatFieldName("comNumberSerialBadgeReader")+this.comNumberSerialBadgeReader.ToString()
				+FormatFieldName("serialReaderType")+((int)this.serialReaderType).ToString()
				+FormatFieldName("serialReaderEndChar")+this.serialReaderEndChar.ToString()
				+FormatFieldName("commandRelayType")+((int)this.commandRelayType).ToString()
				+FormatFieldName("comNumberRelay")+this.comNumberRelay.ToString()
				+FormatFieldName("openRelayDelay_ms")+this.openRelayDelay_ms.ToString()
				+FormatFieldName("displayMsgAccesDelay_ms")+this.displayMsgAccesDelay_ms.ToString()
				+FormatFieldName("forcerRefusDelay_ms")+this.forcerRefusDelay_ms.ToString()
				+FormatFieldName("keyboardReaderEndChar")+this.keyboardReaderEndChar.ToString()
				+FormatFieldName("timeout_checkAcces_ms")+this.timeout_checkAcces_ms.ToString()
				+FormatFieldName("version")+QUAMERA.QUAMERAString.addQuotes(this.version)
				+FormatFieldName("COMNUMBERCOMPTEUR")+this.comNumberCompteur.ToString()
				+FormatFieldName("MAXBADGELENGHT")+this.maxBadgeLenght.ToString()
				+FormatFieldName("BADGECONFIG")+QUAMERA.QUAMERAString.addQuotes(this.badgeConfig.Replace(';',','))
				+FormatFieldName("SHOWDIVISION")+QUAMERA.QUAMERAConvert.boolToInt(this.showDivision).ToString()
				+FormatFieldName("SHOWMESSAGE")+QUAMERA.QUAMERAConvert.boolToInt(this.showMessage).ToString()
				+FormatFieldName("SHOW_VALIDER_FERMER")+QUAMERA.QUAMERAConvert.boolToInt(this.showValiderFermer).ToString()
				+FormatFieldName("NO_LOAD_INDIVIDU_ONSTART")+QUAMERA.QUAMERAConvert.boolToInt(this.noLoadListIndividusOnStart).ToString()
				+FormatFieldName("LOAD_INDIVIDU_ONSERVICE")+QUAMERA.QUAMERAConvert.boolToInt(this.loadListIndividusOnService).ToString()
				+FormatFieldName("SHOWMESSAGE_DELAY_MS")+this.showMessageDelayMs.ToString()
				+" where ID="+this._readerID.ToString()
				);
			// Kept apart and guarded so that a missing COMNUMBERHANDKEY column does not cancel the
			// main update.
			try
			{
				SQL.Exec("update LECTEUR_TOUCHPANEL set "+QUAMERA.QUAMERAString.addGuillemets("COMNUMBERHANDKEY")+" = "+this.comNumberHandkey.ToString()+" where ID="+this._readerID.ToString());
			}
			catch{}
		}
		/// <summary>
		/// Builds the comma, the upper-cased quoted column name and " = " of one SET assignment,
		/// for example "comNumberRelay" gives " ," + quoted "COMNUMBERRELAY" + " = ", so the caller
		/// only appends the value.
		/// </summary>
		private string FormatFieldName(string fieldname)
		{
			return " ,"+QUAMERA.QUAMERAString.addGuillemets(fieldname.ToUpper()) + " = ";
		}

		/// <summary>
		/// lit le paramètre DO_MAJ_CONFIG sans charger toutes les autres valeurs
		/// </summary>
		public static bool DoMAJConfigFromBase(int v_readerID,QUAMERA.DMISQLInterface SQL)
		{

			try
			{
				// Only a stored value of 1 gives true; a null, another value or an exception gives
				// false.
				if (SQL.SelectInt("select DO_MAJ_CONFIG from LECTEUR_TOUCHPANEL where id="+v_readerID.ToString())==1)
					return true;
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// copie les paramètres de cf dans this ; 
		/// les paramètres qui ne figurent pas dans cf ne sont pas recopié ( voir remplissage de cf dans le client Remoting )
		/// indique précisement les paramètres qui sont a renvoyés par le serveur
		/// </summary>
		public bool MAJFromServeur(TouchPanelCongig cf)
		{

			// Copied only when the server marked the config for update. Empty strings, unknown
			// enums and zero delays keep the local values, but port numbers, end chars, length and
			// flags are copied even when 0. Direct field writes skip the setter clamps, except for
			// timeout_checkAcces_ms.
			if (cf.DoMAJConfig)
			{
				if (cf._badgeConfig!="") _badgeConfig=cf._badgeConfig;
				if (cf._badgeForcerRefus!="") _badgeForcerRefus=cf._badgeForcerRefus;
				if (cf._badgeManual!="") _badgeManual=cf._badgeManual;
				if (cf._commandRelayType!=MIVENIX.CommandRelayType.unknown) _commandRelayType=cf._commandRelayType;
				_comNumberRelay=cf._comNumberRelay;
				_comNumberSerialBadgeReader=cf._comNumberSerialBadgeReader;
				_comNumberHandkey=cf._comNumberHandkey;
				_comNumberCompteur=cf._comNumberCompteur;
				if (cf._displayMsgAccesDelay_ms!=0) _displayMsgAccesDelay_ms=cf._displayMsgAccesDelay_ms;
				if (cf._forcerRefusDelay_ms!=0) _forcerRefusDelay_ms=cf._forcerRefusDelay_ms;
				if (cf._openRelayDelay_ms!=0) _openRelayDelay_ms=cf._openRelayDelay_ms;
				// Goes through the setter, so a received value from 1 to 3999 becomes 4000, and 0
				// is kept.
				timeout_checkAcces_ms=cf.timeout_checkAcces_ms;
				_keyboardReaderEndChar=cf._keyboardReaderEndChar;
				_keyboardReaderStartChar=cf._keyboardReaderStartChar;
				_serialReaderEndChar=cf._serialReaderEndChar;
				if (cf._serialReaderType!=MIVENIX.BadgeReaderType.unknown) _serialReaderType=cf._serialReaderType;
				_maxBadgeLenght=cf._maxBadgeLenght;
				_showDivision=cf._showDivision;
				_showMessage=cf._showMessage;
				if (cf._showMessageDelayMs!=0) _showMessageDelayMs=cf._showMessageDelayMs;
				_showValiderFermer=cf._showValiderFermer;
				_noLoadListIndividusOnStart=cf._noLoadListIndividusOnStart;
				_loadListIndividusOnService=cf._loadListIndividusOnService;
			}
			// Clock, badge list timestamp and the settings below are always taken from the server,
			// whatever DoMAJConfig says.
			ServeurDateTime.initFromServeurConfig(cf.currentDateTime);
			lastListIndividuMAJ_OnServeur_Ticks=cf.lastListIndividuMAJ_OnServeur_Ticks;
			// Snapshot compared with afterUpdInfos; for example
			// "C_Restauration-C_NoService-3-True" before and "C_Reservation-C_NoService-3-True"
			// after makes the method return true.
			string beforeUpdInfos=_service.ToString()+"-"+this._serviceResaClosed.ToString()+"-"+this._sitesID+"-"+this.useCheckBadgeValidOnTouchPanel;
			// A received C_NoService keeps the local service, whereas serviceResaClosed is always
			// replaced.
			if (cf._service!=MIVENIX.Service.C_NoService)
				_service=cf._service;
			this._serviceResaClosed=cf.serviceResaClosed;
			// A null list from the server keeps the local reservation days.
			if (cf.resaJoursList()!=null)
				this.setResa_jours_list(cf.resaJoursList());
			// The 54 stored in resaNWeeks is only seen if resaNJours drops to 0 later, because the
			// getter derives weeks from a positive day count.
			if (cf.resaNJours>0)
			{
				this.resaNJours=cf.resaNJours;
				this.resaNWeeks=54;
			}
			// Copied even when 0, unlike resaNJours.
			this.resaNJoursAvant=cf.resaNJoursAvant;
			if (cf.sitesID!="")
				this.sitesID=cf.sitesID;
			// Reads cf's getter, which already checks cf's model badge, and stores the result as
			// this instance's raw flag.
			this.useCheckBadgeValidOnTouchPanel=cf.useCheckBadgeValidOnTouchPanel;
			this.displaySoldeNRepasSeulForStudents=cf.displaySoldeNRepasSeulForStudents;
			if (cf.heuresLecteurOpenOnInput!=null)
				this.heuresLecteurOpenOnInput=cf.heuresLecteurOpenOnInput;
			string afterUpdInfos=_service.ToString()+"-"+this._serviceResaClosed.ToString()+"-"+this._sitesID+"-"+this.useCheckBadgeValidOnTouchPanel;
			// loadbadgeParams reads the static config, not this instance, when building the badge
			// parameters.
			if (Badge.badgeParams==null)
				loadbadgeParams();
			// True when service, closed-hours service, sites or the badge check flag changed,
			// telling the caller to react.
			return (beforeUpdInfos!=afterUpdInfos);

		}




		public override string ToString()
		{
			// modeleTouchPanel is an enum field, so the text shows its name, or its number for an
			// undefined value.
			return " ID : "+this._readerID.ToString()+" - version : "+this.version+ " - Modele : "+this.modeleTouchPanel.ToString();
		}
		public string ToLongString()
		{
			return " ID : "+this._readerID.ToString()+" - version : "+this.version+ " - ect ... ";
		}
		/// <summary>
		/// Resets hardware and display settings to fixed values; the badge lists become "0", unlike
		/// the field initializers, and service, ports of readers 2 to 4, relay delays and
		/// reservation settings stay as they are.
		/// </summary>
		public void setDefaultValues()
		{
			_badgeConfig="0";
			_badgeManual="0";
			_badgeForcerRefus="0";
			_commandRelayType=MIVENIX.CommandRelayType.serial;
			_comNumberRelay=1;
			_comNumberSerialBadgeReader=0;
			_comNumberHandkey=0;
			_comNumberCompteur=0;
			_comNumberServerAcces=2;
			_displayMsgAccesDelay_ms=4000;
			_displaySolde=true;
			_displaySoldeStudents=true;
			_forcerRefusDelay_ms=5000;
			_keyboardReaderEndChar=(byte)'$';
			_keyboardReaderStartChar=0;
			_maxBadgeLenght=0;
			_readerID=0;
			readerID_USB=0;
			readerID_COM1=0;
			readerID_COM2=0;
			_serialReaderEndChar=(byte)'\r';
			_serialReaderType=MIVENIX.BadgeReaderType.barcode;
			_serverAccesType=MIVENIX.ServerAccesType.ip;
			_serverIP="127.0.0.1";
			_currentDateTime=System.DateTime.Now;
			_timeout_checkAcces_ms=10000;
			_serialReaderSpeed=9600;
			_activeTimerCheckConnexionIfConnected=false;
			_activeTimerCheckConnexionIfNotConnected=true;
			_activeTimerCheckConnexionIfSecoursMode=true;
		}
		public int readerID
		{
			get
			{
				return this._readerID;
			}
			set
			{

				this._readerID=value;
			}

		}
		public ServerAccesType serverAccesType
		{
			get
			{
				return _serverAccesType;

			}
			set
			{
				_serverAccesType=value;
			}
		}
		public string serverIP
		{
			get
			{
				return _serverIP;

			}
			set
			{
				_serverIP=value;
			}
		}
		public int  serverPort
		{
			get
			{
				return _serverPort;

			}
			set
			{
				_serverPort=value;
			}
		}
		public byte  comNumberServerAcces
		{
			get
			{
				return _comNumberServerAcces;

			}
			set
			{
				_comNumberServerAcces=value;
			}
		}
		/// <summary>
		/// paramétre propre à une borne pour differencier plusieurs lecteurs sur la même borne
		/// </summary>
		public int readerID_USB
		{
			get
			{
				return this._readerID_USB ;
			}
			set
			{

				this._readerID_USB=value;
			}
		}
		public int readerID_COM1
		{
			get
			{
				return this._readerID_COM1 ;
			}
			set
			{

				this._readerID_COM1=value;
			}
		}

		/// <summary>
		/// id du premier lecteur qui est soit readerID, soit readerID_COM1 si non nul
		/// </summary>
		public int reader1ID
		{
			get
			{
				// For example, COM1 id 0 with readerID 5 gives 5, and COM1 id 7 gives 7 whatever
				// readerID is.
				if (this._readerID_COM1!=0)
					return this._readerID_COM1;
				return _readerID;
			}
		}
		/// <summary>
		/// id du second lecteur
		/// </summary>
		public int reader2ID
		{
			get
			{
				// Unlike reader1ID, there is no fallback: without a COM2 id the second reader
				// reports 0.
				if (this._readerID_COM2 !=0)
					return this._readerID_COM2;
				return 0;
			}
		}
		public int readerID_COM2
		{
			get
			{
				return this._readerID_COM2 ;
			}
			set
			{

				this._readerID_COM2=value;
			}
		}
		public int comNumberSerialBadgeReader
		{
			set
			{
				_comNumberSerialBadgeReader=value;
			}
			get
			{
				return _comNumberSerialBadgeReader;
			}
		}
		public int comNumberSerialBadgeReader2
		{
			set
			{
				_comNumberSerialBadgeReader2=value;
			}
			get
			{
				return _comNumberSerialBadgeReader2;
			}
		}
		public int comNumberHandkey
		{
			set
			{
				_comNumberHandkey=value;
			}
			get
			{
				return _comNumberHandkey;
			}
		}


		public BadgeReaderType serialReaderType
		{
			set
			{
				_serialReaderType=value;
			}
			get
			{
				return _serialReaderType;
			}
		}
		public BadgeReaderType serialReader2Type
		{
			set
			{
				_serialReader2Type=value;
			}
			get
			{
				return _serialReader2Type;
			}
		}
		public int serialReader2Speed
		{
			set
			{
				_serialReader2Speed=value;
			}
			get
			{
				return _serialReader2Speed;
			}
		}
		public int serialReaderSpeed
		{
			set
			{
				_serialReaderSpeed=value;
			}
			get
			{
				return _serialReaderSpeed;
			}
		}

		public byte serialReaderEndChar
		{
			set
			{
				_serialReaderEndChar=value;
			}
			get
			{
				return _serialReaderEndChar;
			}
		}
		public byte serialReader2EndChar
		{
			set
			{
				_serialReader2EndChar=value;
			}
			get
			{
				return _serialReader2EndChar;
			}
		}

		/// <summary>
		/// Builds reader objects in the order COM1, COM2, COM3, COM4 and then the Handkey; with
		/// nothing configured, the list is empty.
		/// </summary>
		public System.Collections.ArrayList getbadgeReaders()
		{
			System.Collections.ArrayList retour = new ArrayList();
			// Sets the stored port as a side effect: a COM1 id of 12 with port 0 sets the port to
			// 1, and the reader on COM1 gets id 12.
			if ((this._comNumberSerialBadgeReader == 0) && (this.readerID_COM1 != 0))
				this._comNumberSerialBadgeReader = 1;
			if ((this._comNumberSerialBadgeReader2 == 0) && (this.readerID_COM2 != 0))
				this._comNumberSerialBadgeReader2 = 2;
			if (this._comNumberSerialBadgeReader > 0)
			{
				CommonBadgeReaderSerial reader;
				reader = this.createSerialReader((byte)this._comNumberSerialBadgeReader,this._serialReaderType);
				reader.serialReaderEndChar = this._serialReaderEndChar;
				if(this.readerID_COM1 != 0)
						reader.readerID = this.readerID_COM1;
				retour.Add(reader);
			}
			if (this._comNumberSerialBadgeReader2 > 0)
			{
				CommonBadgeReaderSerial reader;
				// The second reader uses its own type, end char and speed when they are set, and
				// the first reader's otherwise.
				if(this._serialReader2Type != BadgeReaderType.unknown)
					reader = this.createSerialReader((byte)this._comNumberSerialBadgeReader2,this._serialReader2Type);
				else
					reader = this.createSerialReader((byte)this._comNumberSerialBadgeReader2,this._serialReaderType);
				if(this._serialReader2EndChar == 0)
					reader.serialReaderEndChar = this._serialReaderEndChar;
				else
					reader.serialReaderEndChar = this._serialReader2EndChar;
					// Runs after either end char branch; a speed equal to the first reader's is
					// left to createSerialReader, which already applied that speed when above
					// 9600.
					if((this._serialReader2Speed != 0)&&(this._serialReader2Speed != this._serialReaderSpeed))
					    reader.baudRate=_serialReader2Speed;
				retour.Add(reader);
				if(this.readerID_COM2 != 0)
						reader.readerID = this.readerID_COM2;
			}
			// ajout du 14 nov 2011
			if (this.comNumberSerialBadgeReader3> 0)
			{
				CommonBadgeReaderSerial reader;
				reader = this.createSerialReader((byte)this.comNumberSerialBadgeReader3,this._serialReaderType);
				reader.serialReaderEndChar = this._serialReaderEndChar;
				if(this.readerID_COM3 != 0)
					reader.readerID = this.readerID_COM3;
				retour.Add(reader);
			}
			if (this.comNumberSerialBadgeReader4> 0)
			{
				CommonBadgeReaderSerial reader;
				reader = this.createSerialReader((byte)this.comNumberSerialBadgeReader4,this._serialReaderType);
				reader.serialReaderEndChar = this._serialReaderEndChar;
				if(this.readerID_COM4 != 0)
					reader.readerID = this.readerID_COM4;
				retour.Add(reader);
			}
			// The Handkey reader is added whenever its port is non-zero, independently of the
			// badge readers.
			if (this._comNumberHandkey!=0)
			{
				HandkeyRS232Reader hk=new HandkeyRS232Reader(this._comNumberHandkey);
				retour.Add(hk);
			}

			return retour;
		}
		public CommonBadgeReaderSerial createSerialReader(byte comNum,BadgeReaderType readerType)
		{
			CommonBadgeReaderSerial cbrs=null;
			// MyFare readers get maxBadgeLenght when it is above 0, and the constructor's own
			// default otherwise.
			if (readerType==BadgeReaderType.proxMyFare)
			{
				// min 7 max 12
				BadgeReaderSerialMyFare breader;
				if(this.maxBadgeLenght > 0)
					breader= new BadgeReaderSerialMyFare((int)comNum,(int)this.maxBadgeLenght);
				else
					breader= new BadgeReaderSerialMyFare((int)comNum);
				// The baud rate is only overridden above 9600; lower speeds keep the reader's
				// default.
				if (this._serialReaderSpeed>9600)
					breader.baudRate=_serialReaderSpeed;
				cbrs=breader;
			}
			else if (readerType==BadgeReaderType.idcapt_korrigo)
			{
				BadgeReaderSerialIDCaptKorrigo breader;
				breader= new BadgeReaderSerialIDCaptKorrigo(comNum );
				cbrs=breader;
				}
			else
			{
				BadgeReaderSerial breader=new BadgeReaderSerial(comNum);
				if (this._serialReaderSpeed>9600)
					breader.baudRate=_serialReaderSpeed;
				cbrs=breader;
			}
			return cbrs;
		}
		public ModeleBadge modelBadge
		{
			get
			{
				return this._modelBadge;
			}
			set
			{
				this._modelBadge=value;
			}
		}
		public CommandRelayType commandRelayType
		{
			set
			{
				_commandRelayType=value;
			}
			get
			{
				return _commandRelayType;
			}
		}
		public byte comNumberRelay
		{
			set
			{
				_comNumberRelay=value;
			}
			get
			{
				return _comNumberRelay;
			}
		}

		public byte comNumberRelay2
		{
			set
			{
				_comNumberRelay2=value;
			}
			get
			{
				return _comNumberRelay2;
			}
		}
		/// <summary>
		/// entrée d'ouverture de relais 1
		/// </summary>
		public byte inputRelay1
		{
			set
			{
				_inputRelay1=value;
			}
			get
			{
				return _inputRelay1;
			}
		}
		/// <summary>
		/// durée nbre de ms d'ouverture de relais 1 pour ouverture sur entrée1
		/// </summary>
		public int openRelayDelayInput1_ms
		{
			set
			{
				_openRelayDelayInput1_ms=value;
			}
			get
			{
				return _openRelayDelayInput1_ms;
			}
		}
		/// <summary>
		/// entrée d'ouverture de relais  2
		/// </summary>
		public byte inputRelay2
		{
			set
			{
				_inputRelay2=value;
			}
			get
			{
				return _inputRelay2;
			}
		}
		/// <summary>
		/// durée nbre de ms d'ouverture de relais 2 pour ouverture sur entrée2
		/// </summary>
		public int openRelayDelayInput2_ms
		{
			set
			{
				_openRelayDelayInput2_ms=value;
			}
			get
			{
				return _openRelayDelayInput2_ms;
			}
		}
		/// <summary>
		/// permet de savoir quel niveau de contact définit l'ouverture 1 ou 0
		/// 1 si normal open flanc montant
		/// 0 si normal close 
		/// </summary>
		public byte inputEtatRelay
		{
			set
			{
				_inputEtatRelay=value;
			}
			get
			{
				return _inputEtatRelay;
			}
		}

		/// <summary>
		/// valeur indépendante de readerID
		/// </summary>
		public byte relay1_lecteurID
		{
			set
			{
				_relay1_lecteurID=value;
			}
			get
			{
				return _relay1_lecteurID;
			}
		}
		/// <summary>
		/// valeur indépendante de readerID
		/// </summary>
		public byte relay2_lecteurID
		{
			set
			{
				_relay2_lecteurID=value;
			}
			get
			{
				return _relay2_lecteurID;
			}
		}
		/// <summary>
		/// valeur indépendante de readerID
		/// </summary>
		public byte inputLecteur1
		{
			set
			{
				_inputLecteur1=value;
			}
			get
			{
				return _inputLecteur1;
			}
		}
		/// <summary>
		/// valeur indépendante de readerID
		/// </summary>
		public byte inputLecteur2
		{
			set
			{
				_inputLecteur2=value;
			}
			get
			{
				return _inputLecteur2;
			}
		}
		/// <summary>
		/// com sur laquelle on peut avoir les pulses du lecteur "true photocellule ouverte"
		/// </summary>
		public byte comNumberCompteur
		{
			get
			{
				return this._comNumberCompteur;
			}
			set
			{
				this._comNumberCompteur=value;
			}
		}
		/// <summary>
		/// pour certaine appli il a été demandé
		/// que le décompte se fasse en record mais que si une photocell
		/// est posée sur le plateau pas de gestion des evenements relais
		/// </summary>
		public bool modeCompteur
		{
			get
			{
				return this._modeCompteur;
			}
			set
			{
				this._modeCompteur=value;
			}
		}
		public int openRelayDelay_ms
		{
			set
			{
				_openRelayDelay_ms=value;
			}
			get
			{
				return _openRelayDelay_ms;
			}
		}
		public int openRelay2Delay_ms
		{
			set
			{
				_openRelay2Delay_ms=value;
			}
			get
			{
				return _openRelay2Delay_ms;
			}
		}
		/// <summary>
		/// delai d'affichage du message de résultat d'accés en ms
		/// </summary>
		public int displayMsgAccesDelay_ms
		{
			set
			{
				// For example, 1000 or 25000 becomes 4000, and 3000 is kept.
				if ((value<1500)||(value>20000)) // trop grande sécurité
					_displayMsgAccesDelay_ms=4000;
				else
					_displayMsgAccesDelay_ms=value;
			}
			get
			{
				return _displayMsgAccesDelay_ms;
			}
		}
		/// <summary>
		/// message utilsié dans la forme acceuil du touchpanel si c'est != "" il est affiché 
		/// </summary>
		public string mainMessageWait
		{
			set
			{
				_mainMessageWait=value;
			}
			get
			{
				return _mainMessageWait;
			}
		}
		/// <summary>
		/// delai d'affichage du message de forcer refus en ms
		/// </summary>
		public int forcerRefusDelay_ms
		{
			set
			{
				// Out-of-range values fall back to 4000, not to the 5000 used as the initial
				// value.
				if ((value<1500)||(value>20000)) // trop grande sécurité
					_forcerRefusDelay_ms=4000;
				else
					_forcerRefusDelay_ms=value;
			}
			get
			{
				return _forcerRefusDelay_ms;
			}
		}
		/// <summary>
		/// true si on utilise un lecteur de badge à lecture directe
		/// à api active coté photocellule permet une lecture hors réseau
		/// c'est un indicateur pour base non chargée
		/// </summary>
		public bool useCheckBadgeValidOnTouchPanel
		{
			get
			{
				// True only when the stored flag is set and the badge model is unknown, default or
				// one of the three listed models; the setter stores the raw flag whatever the
				// model.
				return (this._modelBadge==ModeleBadge.ModeleUnknown
					|| this._modelBadge==ModeleBadge.ModeleProxQUAMERA
					|| this._modelBadge==default(ModeleBadge)
					|| this._modelBadge==ModeleBadge.ModeleCodeBarreQUAMERA10
					|| this._modelBadge==ModeleBadge.ModeleCodeBarreQUAMERA12)
					&& this._useCheckBadgeValidOnTouchPanel ;
			}
			set
			{
				this._useCheckBadgeValidOnTouchPanel=value;
			}
		}

		public byte keyboardReaderEndChar
		{
			set
			{
				_keyboardReaderEndChar=value;
			}
			get
			{
				return _keyboardReaderEndChar;
			}
		}
		public byte keyboardReaderStartChar
		{
			set
			{
				_keyboardReaderStartChar=value;
			}
			get
			{
				return _keyboardReaderStartChar;
			}

		}
		public byte maxBadgeLenght
		{
			set
			{
				_maxBadgeLenght=value;
			}
			get
			{
				return _maxBadgeLenght;
			}
		}
		public bool isThisBadgeCodeBarreOrProx(string v_badgeModel,string v_badgeToCheck)
		{
			// Matches on equality, or on containment when the read badge contains "0A" and the
			// model has 6 or more characters: model "ABCDEF" matches "0A00ABCDEF" but not
			// "XYABCDEF". A null badge throws on IndexOf unless the model is also null.
			if (v_badgeToCheck==v_badgeModel)
				return true;
			if ((v_badgeToCheck.IndexOf("0A")!=-1)&&(v_badgeModel.Length>=6))
			{
				if (v_badgeToCheck.IndexOf(v_badgeModel)>=0)
					return true;
			}
			return false;
		}
		/// <summary>
		/// mot de badge qui permet l'ouverture sans relever de passage
		/// </summary>
		public string badgeManual
		{
			set
			{
				_badgeManual=value;
			}
			get
			{
				return _badgeManual;
			}
		}
		/// <summary>
		/// mot de badge qui permet le passage en mode manuel ou le retour en mode automatique
		/// </summary>
		public string [] getBadgeManualList()
		{
			// Splitting "A;;B" gives an empty entry, which only matches an empty badge.
			return this._badgeManual.Split(';');
		}
		public bool isBadgeManual(string v_badge)
		{
			string [] s=getBadgeManualList();
			foreach(string badm in s)
			{
				if (this.isThisBadgeCodeBarreOrProx(badm, v_badge))
					return true;
			}
			return false;
		}
		/// <summary>
		/// mot de badge qui permet le passage en mode manuel ou le retour en mode automatique
		/// </summary>
		public string badgeConfig
		{
			set
			{
				_badgeConfig=value;
			}
			get
			{
				return _badgeConfig;
			}
		}
		/// <summary>
		/// liste des mots de badge qui permet le passage en mode manuel ou le retour en mode automatique
		/// </summary>
		public string [] getBadgeConfigList()
		{
			return this._badgeConfig.Split(';');
		}
		public bool isBadgeConfig(string v_badge)
		{
			// True as soon as any list entry matches.
			string [] s=getBadgeConfigList();
			foreach(string prefBadge in s)
			{
				if (this.isThisBadgeCodeBarreOrProx(prefBadge, v_badge))
					return true;
			}
			return false;
		}
		/// <summary>
		/// mot de badge qui permet le passage en mode forcer refus et l'affichage du message de forcer refus
		/// pas de retour en mode automatique
		/// </summary>
		public string badgeForcerRefus
		{
			set
			{
				_badgeForcerRefus=value;
			}
			get
			{
				return _badgeForcerRefus;
			}
		}
		/// <summary>
		/// liste des mot de badges qui force le refus
		/// </summary>
		public string [] getBadgeForcerRefusList()
		{
			return this._badgeForcerRefus.Split(';');
		}
		public bool isBadgeForcerRefus(string v_badge)
		{
			string [] s=getBadgeForcerRefusList();
			foreach(string badp in s)
			{
				if (this.isThisBadgeCodeBarreOrProx(badp, v_badge))
					return true;
				// A second rule without the "0A" condition: an entry longer than 5 characters
				// found after the first position matches, so entry "123456" matches "99123456" but
				// not "1234567", where it starts at index 0.
				if (v_badge.IndexOf(badp)>0 && badp.Length > 5)
					return true;
			}
			return false;
		}
		/// <summary>
		/// detrmine si la boucle de verification d'actions à effectuer 
		/// doit être en marche
		/// </summary>
		public bool checkActionToDoInterval_ms
		{
			get
			{
				return _checkActionToDoInterval_ms;
			}
			set 
			{
				_checkActionToDoInterval_ms=value;
			}
		}
		/// <summary>
		/// détermine si la boucle de vérification du compteur de passage
		/// doit être en marche
		/// </summary>
		public int ckeckCountPassageInterval_ms
		{
			get
			{
				return _ckeckCountPassageInterval_ms;
			}
			set 
			{
				_ckeckCountPassageInterval_ms=value;
			}
		}
		/// <summary>
		/// ticks de la dernière date que le touchpanel a récupéré pour maj individu
		/// </summary>
		public long lastListIndividuMAJ_OnServeur_Ticks
		{
			get
			{
				return this._lastListIndividuMAJ_OnServeur_Ticks ;
			}
			set
			{
				this._lastListIndividuMAJ_OnServeur_Ticks=value;
			}
		}

		public bool DoMAJConfig
		{
			get
			{
				return _DoMAJConfig;
			}
			set
			{
				_DoMAJConfig=value;
			}
		}
		public bool showDivision
		{
			get
			{
				return _showDivision;
			}
			set
			{
				_showDivision=value;
			}
		}
		public bool showMessage
		{
			get
			{
				return _showMessage;
			}
			set
			{
				_showMessage=value;
			}
		}
		public int showMessageDelayMs
		{
			get
			{
				return _showMessageDelayMs;
			}
			set
			{
				_showMessageDelayMs=value;
			}
		}
		public bool showValiderFermer
		{
			get
			{
				// A photocopy panel never shows this button, whatever is stored.
				if (service==Service.C_Photocopie) 
					return false;
				return _showValiderFermer;
			}
			set
			{
				_showValiderFermer=value;
			}
		}
		//obsolete
		public byte phidgetInitComNumberRelay
		{
			get
			{
				// A photocopy panel always reports 0 here.
				if(service==Service.C_Photocopie) 
                    return 0;
				return _phidgetInitComNumberRelay;
			}
			set
			{
				_phidgetInitComNumberRelay=value;
			}
		}
		public bool passageManuelInactif
		{
			get
			{
				return _passageManuelInactif;
			}
			set
			{
				_passageManuelInactif=value;
			}
		}
		public bool compteurLecteurSeul
		{
			get
			{
				return _compteurLecteurSeul;
			}
			set
			{
				_compteurLecteurSeul=value;
			}
		}
		public bool displayTotalPassagesOnService
		{
			get
			{
				return _displayTotalPassagesOnService;
			}
			set
			{
				_displayTotalPassagesOnService=value;
			}
		}
		public int resaNWeeks
		{
			get
			{
				// cas du nouveaux N_JOURS_APRES
				if (this._resaNJours>0)
					return QUAMERA.QUAMERAMath.arrondiSup(QUAMERA.QUAMERAMath.divide(this._resaNJours,7));
				return _resaNWeeks;
			}
			set
			{
				_resaNWeeks=value;
			}
		}
		public int resaNJours
		{
			get
			{
				return _resaNJours;
			}
			set
			{
				_resaNJours=value;
			}
		}
		// obsolete 
		public int resaNJoursApres
		{
			// Reads the same field as resaNJours.
			get
			{
				return _resaNJours;
			}
		}
		public int resaNJoursAvant
		{
			get
			{
				return _resaNJoursAvant;
			}
			set
			{
				_resaNJoursAvant=value;
			}
		}
		public bool showLogForm
		{
			get
			{
				return _showLogForm;
			}
			set
			{
				_showLogForm=value;
			}
		}
		public bool dupliqueurAffichage
		{
			get
			{
				return _dupliqueurAffichage;
			}
			set
			{
				_dupliqueurAffichage=value;
			}
		}
		public bool borneConsultation
		{
			get
			{
				return _borneConsultation;
			}
			set
			{
				_borneConsultation=value;
			}
		}
		public bool borneEnrollement
		{
			get
			{
				return _borneEnrollement;
			}
			set
			{
				_borneEnrollement=value;
			}
		}
		/// <summary>
		/// timeout socket, lors de controle d'acces input
		/// attention quand on passe a 0 ceci signifie 
		/// que c'est le serveur qui controle l'ouverture
		/// directement et non pas à qui commande le relai
		/// </summary>
		public int  timeout_checkAcces_ms
		{
			get
			{
				return _timeout_checkAcces_ms;

			}
			set
			{
				// For example, 2000 becomes 4000, while 0 and negative values are stored
				// unchanged.
				if ((value>0)&&(value<4000)) 
					_timeout_checkAcces_ms=4000;
				else
					_timeout_checkAcces_ms=value;
			}
		}

		/// <summary>
		/// timeout en ms pour avoir une réponse sur la photos 
		/// pas conservé dans la config serveur car on ne doit pas avoir
		/// différenciation des timeout entre les postes
		/// </summary>
		public int timeout_getReponsePhoto_ms()
		{
			// Each timeout_* method returns 0 when timeout_checkAcces_ms is 0, and its fixed value
			// otherwise.
			if (timeout_checkAcces_ms==0) return 0;
			return 10000;
		}
		/// <summary>
		/// timeout en ms pour avoir une réponse sur la config
		/// pas conservé dans la config serveur car on ne doit pas avoir
		/// différenciation des timeout entre les postes
		/// </summary>
		public int timeout_GET_CONFIG_ms()
		{
			if (timeout_checkAcces_ms==0) return 0;
			return 4000;
		}
		/// <summary>
		/// timeout en ms pour avoir une réponse sur la config
		/// pas conservé dans la config serveur car on ne doit pas avoir
		/// différenciation des timeout entre les postes
		/// </summary>
		public int timeout_GET_COUNT_PASSAGE_ms()
		{
			if (timeout_checkAcces_ms==0) return 0;
			return 4000;
		}
		/// <summary>
		/// timeout en ms pour avoir une réponse sur la base
		/// pas conservé dans la config serveur car on ne doit pas avoir
		/// différenciation des timeout entre les postes
		/// </summary>
		public int timeout_getReponseBase_ms()
		{
			if (timeout_checkAcces_ms==0) return 0;
			return 4000;
		}
		/// <summary>
		/// timeout en ms pour avoir une réponse de la recup de la liste des individus
		/// pas conservé dans la config serveur car on ne doit pas avoir
		/// différenciation des timeout entre les postes
		/// </summary>
		public int timeout_getListIndividu_ms()
		{
			if (timeout_checkAcces_ms==0) return 0;
			return 60000;
		}


		/// <summary>
		/// valeurs comp&#233;mentaires teles que la valeur du champ DISPLAYSOLDE de la table LECTEUR
		/// </summary>
		public string complement
		{
			// Packs and unpacks the key/value pairs that Serialize and Deserialize carry as one
			// string.
			get
			{
				return this.getComplement();
			}
			set
			{
				this.setComplement(value);
			}

		}
		private string getComplement()
		{
			QUAMERA.Complement c=new QUAMERA.Complement();
			// setComplement treats only the text "1" as true for the boolean keys.
			c.setValue("resaDeleteAllowedForNextDay",_resaDeleteAllowedForNextDay);
			c.setValue("modeleTouchPanel",((int)this.modeleTouchPanel).ToString());
			c.setValue("useCheckBadgeValidOnTouchPanel",this.useCheckBadgeValidOnTouchPanel);
			c.setValue("sites",_sitesID);
			c.setValue("resaNJoursAvant",resaNJoursAvant.ToString());
			c.setValue("resaNJours",resaNJours.ToString());
			c.setValue("displaySoldeNRepasSeulForStudents",displaySoldeNRepasSeulForStudents);
			
			// Depends on the static isServer: a client sends its reader ids, and a server sends
			// the opening hours.
			if (!isServer)
			{
				readersIDList="";
				// For example, reader ids 5 and 9 give "5,9", 0 and 9 give "9", and 0 and 0 leave
				// the key out.
				if(this.reader1ID!=0)
					readersIDList=this.reader1ID.ToString();
				if(this.reader2ID!=0)
				{
					if (readersIDList!="")
						readersIDList=readersIDList+","+reader2ID.ToString();
					else 
						readersIDList+=reader2ID.ToString();
				}
                if(readersIDList!="")
                    c.setValue("readersID",readersIDList);
			}
			if (isServer)
			{
				if ((this.heuresLecteurOpenOnInput!=null)&&(this.heuresLecteurOpenOnInput.list.Count>0))
					c.setValue("heuresLecteurOpenOnInput",this.heuresLecteurOpenOnInput.ToString());
			}
			return c.ToString();
		}
		private void setComplement(string value)
		{
			// Missing keys leave the matching fields unchanged, and integer or list values that
			// fail to parse are ignored.
			QUAMERA.Complement c=new QUAMERA.Complement(value);
			if (c.keyExists("resaDeleteAllowedForNextDay"))
				this._resaDeleteAllowedForNextDay=c.getValue("resaDeleteAllowedForNextDay")=="1";
			if (c.keyExists("modeleTouchPanel"))
			{
				try
				{
					// An integer outside the defined ModeleTouchPanel values is still stored as
					// that number.
					modeleTouchPanel=(ModeleTouchPanel)Int32.Parse(c.getValue("modeleTouchPanel"));
				}
				catch{}
			}
			if (c.keyExists("useCheckBadgeValidOnTouchPanel"))
				this.useCheckBadgeValidOnTouchPanel=c.getValue("useCheckBadgeValidOnTouchPanel")=="1";
			
			if (c.keyExists("sites"))
				this._sitesID=c.getValue("sites");
			
			if (c.keyExists("readersID"))
				this.readersIDList=c.getValue("readersID");
			
			if (c.keyExists("heuresLecteurOpenOnInput"))
			{
				try
				{
					this.heuresLecteurOpenOnInput=new AccesHebdoLecteurList(c.getValue("heuresLecteurOpenOnInput"));
				}
				catch{}
			}
			if (c.keyExists("resaNJours"))
			{
				try
				{
					this._resaNJours=Int32.Parse(c.getValue("resaNJours"));
				}
				catch{}
			}
			if (c.keyExists("resaNJoursAvant"))
			{
				try
				{
					this._resaNJoursAvant=Int32.Parse(c.getValue("resaNJoursAvant"));
				}
				catch{}
			}
			if (c.keyExists("displaySoldeNRepasSeulForStudents"))
				this._displaySoldeNRepasSeulForStudents=c.getValue("displaySoldeNRepasSeulForStudents")=="1";
		}

		public DateTime currentDateTime
		{
			get
			{
				return _currentDateTime;
			}
		}
		/// <summary>
		/// The property is read-only, so this method is the only way to set the date apart from
		/// Deserialize.
		/// </summary>
		public void setcurrentDateTime(System.DateTime value)
		{
			_currentDateTime=value;
		}
		/// <summary>
		/// si True alors pas de mise à jour de la liste des individus dans la base
		/// du touchpanel au demarage
		/// </summary>
		public bool noLoadListIndividusOnStart
		{
			get
			{
				return _noLoadListIndividusOnStart;
			}
			set
			{
				_noLoadListIndividusOnStart=value;
			}
		}
		/// <summary>
		/// indique que le touchpanel ne doit jamais charger la liste des individus 
		/// par la méthode conventionnelle d'appel de méthode du serveur, le touchpanel doit 
		/// soit attendre pour chercher la liste sur son FTPserveur soit la chercher 
		/// a chaque acces (selon config bul ou FTP ou DB)
		/// </summary>
		public bool neverLoadListIndividusFromServeur
		{
			get
			{
				return _neverLoadListIndividusFromServeur;
			}
			set
			{
				_neverLoadListIndividusFromServeur=value;
			}
		}

		public bool loadListIndividusOnService
		{
			get
			{
				return _loadListIndividusOnService;
			}
			set
			{
				_loadListIndividusOnService=value;
			}
		}
		public string loadListIndividusHeures
		{
			get
			{
				return _loadListIndividusHeures;
			}
			set
			{
				_loadListIndividusHeures=value;
			}
		}
		/// <summary>
		/// si false recupere la liste des individus via le service 
		/// BdaUtilities du serveur en utilisant remoting
		/// si true récupère le fichier listIndividu.csv sur le serveur via FTP
		/// </summary>
		public bool loadListIndividuFromServeurWithMethodTextFile
		{
			get
			{
				return _loadListIndividuFromServeurWithMethodTextFile;
			}
			set
			{
				_loadListIndividuFromServeurWithMethodTextFile=value;
			}
		}
		public int logLevel
		{
			get
			{
				return _logLevel;
			}
			set
			{
				_logLevel=value;
			}
		}


		/// <summary>
		/// détermine si l'appui sur le boutton badge oublié est permis ou pas
		/// </summary>
		public bool badgeOublie
		{
			get
			{
				return _badgeOublie;
			}
			set
			{
				_badgeOublie=value;
			}
		}
		/// <summary>
		/// temps d'ouverture en ms du formulaire lors de l'oubli de badge
		/// </summary>
		public int badgeOublieDelaiMs
		{
			get
			{
				return _badgeOublieDelaiMs;
			}
			set
			{
				_badgeOublieDelaiMs=value;
			}
		}
		/// <summary>
		/// detrmine si on imprime ou non le ticket badge
		/// </summary>
		public bool ticketBadge
		{
			get
			{
				return _ticketBadge;
			}
			set
			{
				_ticketBadge=value;
			}
		}
		/// <summary>
		/// determine s'il faut ou non jeter un badge (appeler Service.DUP)
		/// </summary>
		public bool badgeJetable
		{
			get
			{
				return _badgeJetable;
			}
			set
			{
				_badgeJetable=value;
			}
		}

		public bool buttonForcerRefus
		{
			set
			{
				_buttonForcerRefus=value;
			}
			get
			{
				return _buttonForcerRefus;
			}
		}
		public bool buttonConfig
		{
			set
			{
				_buttonConfig=value;
			}
			get
			{
				return _buttonConfig;
			}
		}
		public bool DisplayRestartServeur
		{
			set
			{
				_DisplayRestartServeur=value;
			}
			get
			{
				return _DisplayRestartServeur;
			}
		}
        public bool buttonOpenRelay
		{
			set
			{
                _buttonOpenRelay=value;
			}
			get
			{
                return _buttonOpenRelay;
			}
		}
		public bool displayInput1State
		{
			set
			{
				_displayInput1State=value;
			}
			get
			{
				return _displayInput1State;
			}
		}
		/// <summary>
		/// sert à bloquer les plateaux, propre à une appli cliente
		/// valeur reservé à plus de 9 relais; moins de 9 relais inActif ( r&#233;gle en dur dans le code )
		/// </summary>
		public byte inputEmpecheAcces
		{
			set
			{
				_inputEmpecheAcces=value;
			}
			get
			{
				return _inputEmpecheAcces;
			}
		}
		public bool inputEmpecheAccesOnHigh
		{
			set
			{
				_inputEmpecheAccesOnHigh=value;
			}
			get
			{
				return _inputEmpecheAccesOnHigh;
			}
		}
		public string EmpecheAccesMessage
		{
			set
			{
				_EmpecheAccesMessage=value;
			}
			get
			{
				return _EmpecheAccesMessage;
			}
		}
		
		public bool displayRelayTest
		{
			set
			{
				_displayRelayTest=value;
			}
			get
			{
				return _displayRelayTest;
			}
		}
		public bool resaDeleteAllowedForNextDay
		{
			set
			{
				_resaDeleteAllowedForNextDay=value;
			}
			get
			{
				return _resaDeleteAllowedForNextDay;
			}
		}
		public Service service
		{
			set
			{
				_service=value;
			}
			get
			{
				return _service;
			}
		}
		public Service serviceResaClosed
		{
			set
			{
				this._serviceResaClosed=value;
			}
			get
			{
				return this._serviceResaClosed ;
			}
		}
		public Service serviceCurrent(DateTime dateheure)
		{
			// c'est un doublet avec fonction Service.serviceCurrent(MIVENIX.TouchPanelCongig c,System.DateTime dateHeure)
			if ((this.service==Service.C_Reservation)
				&&(this._serviceResaClosed!=Service.C_NoService)
				&&(this.resaJoursList()!=null)
				&&(!this.resaJoursList().resaOpenned(dateheure)))
				return this._serviceResaClosed;
			return this.service;
		}

		public bool activeTimerCheckConnexionIfConnected
		{
			set
			{
				this._activeTimerCheckConnexionIfConnected=value;
			}
			get
			{
				return this._activeTimerCheckConnexionIfConnected ;
			}
		}
		public bool activeTimerCheckConnexionIfNotConnected
		{
			set
			{
				this._activeTimerCheckConnexionIfNotConnected=value;
			}
			get
			{
				return this._activeTimerCheckConnexionIfNotConnected ;
			}
		}
		public bool secoursMode
		{
			set
			{
				this._secoursMode=value;
			}
			get
			{
				return this._secoursMode ;
			}
		}
		public bool startInSecoursMode
		{
			set
			{
				this._startInSecoursMode=value;
			}
			get
			{
				return this._startInSecoursMode ;
			}
		}
		public bool secoursOnlyIndivInList
		{
			set
			{
				this._secoursOnlyIndivInList=value;
			}
			get
			{
				return this._secoursOnlyIndivInList ;
			}
		}
		public int secoursNPassageMaxIndividu
		{
			set
			{
				this._secoursNPassageMaxIndividu=value;
			}
			get
			{
				return this._secoursNPassageMaxIndividu ;
			}
		}
		/// <summary>
		///  ticks , différence d'heure avec le serveur
		/// </summary>
		public long deltaToServeurTimeTicks
		{
			set
			{
				this._deltaToServeurTimeTicks=value;
			}
			get
			{
				return this._deltaToServeurTimeTicks ;
			}
		}
		/// <summary>
		///  ticks , différence de date avec le serveur
		/// </summary>
		public long deltaToServeurDateTicks
		{
			set
			{
				this._deltaToServeurDateTicks=value;
			}
			get
			{
				return this._deltaToServeurDateTicks ;
			}
		}
		public bool activeTimerCheckConnexionIfSecoursMode
		{
			set
			{
				this._activeTimerCheckConnexionIfSecoursMode=value;
			}
			get
			{
				return this._activeTimerCheckConnexionIfSecoursMode;
			}
		}
		public bool isBornePreEncaissement
		{
			set
			{
				this._isBornePreEncaissement=value;
			}
			get
			{
				return this._isBornePreEncaissement ;
			}
		}
		/// <summary>
		/// delai d'affichage des soldes en ms
		/// </summary>
		public int displaySoldesIndividu_ms
		{
			set
			{
				if ((value<1500)||(value>20000)) // trop grande sécurité
					this._displaySoldesIndividu_ms=10000;
				else
					this._displaySoldesIndividu_ms=value;
			}
			get
			{
				return this._displaySoldesIndividu_ms;
			}
		}
		public string sitesID
		{
			set
			{
				this._sitesID=value;
			}
			get
			{
				return this._sitesID;
			}
		}
		public int[] getSitesID()
		{
			// For example, "3.x.7" gives {3,0,7}, since unparsable parts become 0, and a blank
			// string gives an empty array.
			if (this._sitesID.Trim()=="")
				return new int[0];
			try
			{
				string [] sz=this._sitesID.Trim().Split(new char[]{'.'});
				int [] iz=new int[sz.Length];
				for (int i=0;i<sz.Length;i++)
				{
					try{iz[i]=Int32.Parse(sz[i]);}
					catch{iz[i]=0;}
				}
				return iz;
	
			}
			catch
			{
				return new int[0];
			}
		}
		public void setSitesID(int[] sites)
		{
			this._sitesID="";
			// For example, {3,7} gives "3.7" and an empty array gives "".
			for (int i=0;i<sites.Length;i++)
			{
				if (i==0)
					this._sitesID+=sites[i].ToString();
				else
					this._sitesID+="."+sites[i].ToString();
			}
		}

		public void setResa_jours_list(Resa_jours_list value)
		{
			this._resaJoursList=value;
		}
		public Resa_jours_list resaJoursList()
		{
			return this._resaJoursList;
		}
		public bool resaForNextRepas
		{
			set
			{
				this._resaForNextRepas=value;
			}
			get
			{
				return this._resaForNextRepas ;
			}
		}
		public bool confirmEachResa
		{
			set
			{
				this._confirmEachResa=value;
			}
			get
			{
				return this._confirmEachResa ;
			}
		}
		public bool closeResaOnValidation
		{
			set
			{
				this._closeResaOnValidation=value;
			}
			get
			{
				return this._closeResaOnValidation ;
			}
		}
		public int afficheurCom
		{
			set
			{
				this._afficheurCom=value;
			}
			get
			{
				return this._afficheurCom ;
			}
		}
		public int serialCommandCom
		{
			set
			{
				this._serialCommandCom=value;
			}
			get
			{
				return this._serialCommandCom ;
			}
		}
		public int printerCom
		{
			set
			{
				this._printerCom=value;
			}
			get
			{
				return this._printerCom ;
			}
		}
		public int printerPaperEnd
		{
			set
			{
				this._printerPaperEnd=value;
				// The integer is cast to PaperKOAction, so it must hold a value of that enum.
				QUAMERA.QUAMERAPaperStatut.blockIfPaperKOCommon=(QUAMERA.QUAMERAPaperStatut.PaperKOAction) value;
			}
			get
			{
				return this._printerPaperEnd ;
			}
		}
		public string ticketTitre
		{
			set
			{
				this._ticketTitre=value;
			}
			get
			{
				return this._ticketTitre ;
			}
		}
		public bool printTicketPassage
		{
			set
			{
				this._printTicketPassage=value;
			}
			get
			{
				return this._printTicketPassage;
			}
		}
		/// <summary>
		/// nom de l'imprimante windows (prinage avec le pilote windows) 
		/// utilisé par developper serveur pour l'impression de listes sur PDF 
		/// </summary>
		public string printerName
		{
			set
			{
				this._printerName=value;
			}
			get
			{
				return this._printerName ;
			}
		}
		public bool prestationChoisir
		{
			set
			{
				this._prestationChoisir=value;
			}
			get
			{
				return this._prestationChoisir;
			}
		}
		public string prestationsID
		{
			set
			{
				this._prestationsID=value;
			}
			get
			{
				return this._prestationsID;
			}
		}
		public string prestationsDes
		{
			set
			{
				this._prestationsDes=value;
			}
			get
			{
				return this._prestationsDes;
			}
		}
		public bool serveurAction
		{
			set
			{
				this._serveurAction=value;
			}
			get
			{
				return this._serveurAction;
			}
		}
		public bool buttonClose_show
		{
			set
			{
				this._buttonClose_show=value;
			}
			get
			{
				return this._buttonClose_show;
			}
		}
		public bool buttonCafetOpen_show
		{
			set
			{
				this._buttonCafetOpen_show=value;
			}
			get
			{
				return this._buttonCafetOpen_show;
			}
		}
		public bool disconnectAfterEachCall
		{
			set
			{
				this._disconnectAfterEachCall=value;
				// Also changes the static ClientSocket setting, so every client connection follows
				// the last assignment.
				ClientSocket.disconnectAfterEachCall=value;
			}
			get
			{
				return this._disconnectAfterEachCall;
			}
		}
		public void loadbadgeParams()
		{
			// Runs only when no global badge parameters exist, and takes the model and sites from
			// the static config rather than from this instance.
			if (Badge.badgeParams==null)
			{
				Badge.badgeParams=new BadgeParams();
				Badge.badgeParams.modelebadge=config.modelBadge;
				if (config.getSitesID().Length>0)
					Badge.badgeParams.sitesID=config.getSitesID();
			}
		}
		#endregion serialisation
		#region static Xml
		/// <summary>
		/// charge le fichier de config XML de path par défaut
		/// </summary>
		public static void loadFromFile()
		{
			loadFromFile(null);
		}
		static string _XMLFilename;
		/// <summary>
		/// charge le fichier de config XML de path v_fileName
		/// </summary>
		public static void loadFromFile(string v_fileName)
		{
			// A null or empty name means config.xml in the application path; if that file does not
			// exist, the relative "config.xml" is tried.
			if ((v_fileName==null)||(v_fileName==""))
				v_fileName=QUAMERA.QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
			try
			{	// Sur le simulateur, il me faut éviter les erreurs .\\.\\config.xml
				if (!System.IO.File.Exists(v_fileName)) v_fileName="config.xml";
			}
			catch {v_fileName="config.xml";}
			_XMLFilename=v_fileName;
			// BadgeReader is declared so that the serializer accepts it within the configuration
			// graph.
			System.Type[] alsoTypes = { typeof(MIVENIX.BadgeReader) };
			System.Xml.Serialization.XmlSerializer s= new XmlSerializer(typeof(TouchPanelCongig), alsoTypes); //ou XmlSerializer(Type[]),SoapSerializer....
			// If the file cannot be opened, the exception leaves the method before config is
			// cleared.
			FileStream f = new FileStream(v_fileName, System.IO.FileMode.Open);
			// Cleared before reading: if deserialization throws, config stays null and the next
			// read of config creates a default instance.
			config=null ;
			if (f!=null)
			{
				try
				{
					XmlTextReader xw = new XmlTextReader(f);
					// With no resolver, the reader does not fetch external resources referenced by
					// the XML.
					xw.XmlResolver=null;
				
					config =(TouchPanelCongig) s.Deserialize(xw);
					SocketsParam.serverPort=config.serverPort;

				}
				finally
				{
					if (null!=f)
						f.Close();
        
				}
			}
			// Runs after the file has been read, so a photocopy service also loads its own
			// parameters.
			if (config.service==Service.C_Photocopie)
			{
				config.photocopieParams=new PhotocopieParams();
				config.photocopieParams.loadConfig();
			}
			QUAMERA.QUAMERAPaperStatut.blockIfPaperKOCommon=(QUAMERA.QUAMERAPaperStatut.PaperKOAction) config.printerPaperEnd;
		}	
		public static string XMLFilename
		{
			get
			{
				return _XMLFilename;
			}
		}
		public static void saveToFile()
		{
			saveToFile(null,true);
		}
		public static void saveToFile(bool makeACopyOfPreviousFile)
		{
			saveToFile(null,makeACopyOfPreviousFile);
		}
		/// <summary>
		/// Writes this instance, not the shared config, on a new thread that is never joined;
		/// callers do not learn when it ends or whether it failed.
		/// </summary>
		public void saveToFileAsynch()
		{
			System.Threading.Thread t=new System.Threading.Thread(new System.Threading.ThreadStart(saveThisToFile));
			t.Start();
		}
		public void saveThisToFile()
		{
			string v_fileName="";
			v_fileName=QUAMERA.QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
			
			_XMLFilename=v_fileName;
			System.Type[] alsoTypes = { typeof(MIVENIX.BadgeReader) };
			System.Xml.Serialization.XmlSerializer s= new XmlSerializer(typeof(TouchPanelCongig), alsoTypes); //ou XmlSerializer(Type[]),SoapSerializer....
			// Writes to a temporary file first, so an exception during serialization leaves
			// config.xml untouched; the copy then overwrites it and the temporary file is deleted.
			string newFile=v_fileName+".temp.xml";
			TextWriter w = new StreamWriter(newFile);
			s.Serialize(w,this);
			w.Close();		
			System.IO.File.Copy(newFile,v_fileName,true);
			System.IO.File.Delete(newFile);
			if (photocopieParams!=null)
			{
				photocopieParams.saveConfig();
			}
			
		}
		public static void saveToFile(string v_fileName,bool makeACopyOfPreviousFile)
		{
			v_fileName=QUAMERA.QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
			
			_XMLFilename=v_fileName;
			// The dated backup is taken from the file about to be overwritten.
			if (makeACopyOfPreviousFile)
				save_a_copy_of_XMLFile();
			System.Type[] alsoTypes = { typeof(MIVENIX.BadgeReader) };
			System.Xml.Serialization.XmlSerializer s= new XmlSerializer(typeof(TouchPanelCongig), alsoTypes); //ou XmlSerializer(Type[]),SoapSerializer....
			string newFile=v_fileName+".temp.xml";
			TextWriter w = new StreamWriter(newFile);
			s.Serialize(w,config);
			w.Close();		
			System.IO.File.Copy(newFile,v_fileName,true);
			System.IO.File.Delete(newFile);
			if (config.photocopieParams!=null)
			{
				config.photocopieParams.saveConfig();
			}
		}
		/// <summary>
		/// a utiliser aprés saveToFile
		/// </summary>
		public static bool save_a_copy_of_XMLFile()
		{
			try{
			// Copies into a save.config folder next to the file, named
			// config.<dd.MM.yy_HH.mm>.xml; a second copy within the same minute throws because
			// Copy does not overwrite, and the method returns false.
			if (System.IO.File.Exists(TouchPanelCongig.XMLFilename))
			{
				string s=QUAMERA.QUAMERAFileNameFunctions.Concat(System.IO.Path.GetDirectoryName(TouchPanelCongig.XMLFilename),"save.config");
				if (!System.IO.Directory.Exists(s))
					System.IO.Directory.CreateDirectory(s);
				System.IO.File.Copy(TouchPanelCongig.XMLFilename,QUAMERA.QUAMERAFileNameFunctions.Concat(s,"config."+System.DateTime.Now.ToString("dd.MM.yy_HH.mm")+".xml"));
			}
			return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion static Xml
		#region serialisation
		
		#region binaire
		/// <summary>
		/// Selects what getComplement packs: reader ids on a client, opening hours on a server.
		/// </summary>
		public static bool isServer=false;
		/// <summary>
		/// Current binary format version, 6, used as the initial _versionSerialisation of each
		/// instance.
		/// </summary>
		static int _versionClass=6;
		#endregion binaire
		public void Serialize(System.IO.Stream stream)
		{
			// The writer is flushed but not closed, so the caller's stream stays open.
			System.IO.BinaryWriter w=new System.IO.BinaryWriter(stream);
			Serialize(w);
			w.Flush();
		}
		public void Serialize(System.IO.BinaryWriter writer)
		{
			// The write order must match Deserialize exactly. Enums go out as one byte, strings
			// are length-prefixed by BinaryWriter, and the date goes out as ticks.
			writer.Write(this._versionSerialisation);
			writer.Write(this._readerID);
			writer.Write((byte)((int)this._serverAccesType));
			writer.Write(this._serverIP);
			writer.Write(this._comNumberServerAcces);
			writer.Write(this._badgeConfig);
			writer.Write(this._badgeForcerRefus);
			writer.Write(this._badgeManual);
			writer.Write((byte)((int)this._commandRelayType));
			writer.Write(this._comNumberRelay);
			writer.Write(this._openRelayDelay_ms);
			writer.Write(this._comNumberSerialBadgeReader);
			writer.Write(this._displayMsgAccesDelay_ms);
			writer.Write(this._displaySolde);
			writer.Write(this._displaySoldeStudents);
			writer.Write(this._forcerRefusDelay_ms);
			writer.Write(this._keyboardReaderEndChar);
			writer.Write(this._keyboardReaderStartChar);
			writer.Write(this._serialReaderEndChar);
			writer.Write((byte)((int)this._serialReaderType));
			writer.Write(this._lastListIndividuMAJ_OnServeur_Ticks);
			writer.Write(this._DoMAJConfig);
			writer.Write(this._version);
			writer.Write(this._currentDateTime.Ticks);
			// Optional blocks depend on the version: above 0 the complement and display block,
			// above 2 the Handkey, above 3 the speed, above 4 the service and reservation list,
			// above 5 the closed-hours service; version 3, for example, stops before the speed.
			if (this._versionSerialisation>0)
			{
				writer.Write(this.complement);//version 1
				writer.Write(this._timeout_checkAcces_ms);//version 1
				writer.Write(this._showDivision);//version 1
				writer.Write(this._showMessage);//version 1
				writer.Write(this._showMessageDelayMs);//version 1
				writer.Write(this._showValiderFermer);//version 1
				writer.Write(this._loadListIndividusOnService);//version 1
				writer.Write(this._loadListIndividusHeures);//version 1
				writer.Write(this._comNumberCompteur);
				writer.Write(this._noLoadListIndividusOnStart);//version 1
			}
			if (this._versionSerialisation>2)
			{
				writer.Write(this._comNumberHandkey);
			}
			if (this._versionSerialisation>3)
			{
				writer.Write(this._serialReaderSpeed);
			}
			if (this._versionSerialisation>4)
			{
				byte s=(byte) this._service ;
				writer.Write(s);
				if ((this._service==Service.C_Reservation)
					&&(this.resaJoursList()!=null)
					&&(this.resaJoursList().list.Count>0))
				{
					// The literal 1 is an Int32, four bytes, which Deserialize reads back with
					// ReadInt32.
					writer.Write(1);
					this.resaJoursList().Serialize(writer);
				}
				else
				{
					writer.Write(0);
				}
			}
			if (this._versionSerialisation>5)
			{
				byte s=(byte) this._serviceResaClosed ;
				writer.Write(s);
			}
		}

		public void Deserialize(System.IO.Stream stream)
		{
			// The reader is not closed, so the caller's stream stays usable.
			System.IO.BinaryReader r=new System.IO.BinaryReader(stream);
			Deserialize(r);
		}
		public void Deserialize(System.IO.BinaryReader reader)
		{
			// This instance adopts the sender's version, so a later Serialize writes the same
			// blocks; fields absent from the stream keep their current values.
			this._versionSerialisation=reader.ReadInt32();
			this._readerID=reader.ReadInt32();
			this._serverAccesType=(MIVENIX.ServerAccesType) reader.ReadByte();
			this._serverIP=reader.ReadString();
			this._comNumberServerAcces=reader.ReadByte();
			this._badgeConfig=reader.ReadString();
			this._badgeForcerRefus=reader.ReadString();
			this._badgeManual=reader.ReadString();
			this._commandRelayType=(MIVENIX.CommandRelayType) reader.ReadByte();
			this._comNumberRelay=reader.ReadByte();
			this._openRelayDelay_ms=reader.ReadInt32();
			this._comNumberSerialBadgeReader=reader.ReadInt32();
			this._displayMsgAccesDelay_ms=reader.ReadInt32();
			this._displaySolde=reader.ReadBoolean();
			this._displaySoldeStudents=reader.ReadBoolean();
			this._forcerRefusDelay_ms=reader.ReadInt32();
			this._keyboardReaderEndChar=reader.ReadByte();
			this._keyboardReaderStartChar=reader.ReadByte();
			this._serialReaderEndChar=reader.ReadByte();
			this._serialReaderType=(MIVENIX.BadgeReaderType) reader.ReadByte();
			this._lastListIndividuMAJ_OnServeur_Ticks=reader.ReadInt64();
			this._DoMAJConfig=reader.ReadBoolean();
			this._version=reader.ReadString();
			this._currentDateTime=new System.DateTime(reader.ReadInt64());
			
			if (this._versionSerialisation>0)
			{
				// Goes through the complement setter, so setComplement applies the key/value pairs
				// at this point.
				this.complement=reader.ReadString();
				this._timeout_checkAcces_ms=reader.ReadInt32();
				this._showDivision=reader.ReadBoolean();
				this._showMessage=reader.ReadBoolean();
				this._showMessageDelayMs=reader.ReadInt32();
				this._showValiderFermer=reader.ReadBoolean();
				_loadListIndividusOnService=reader.ReadBoolean();
				this._loadListIndividusHeures=reader.ReadString();
				this._comNumberCompteur=reader.ReadByte();
				this._noLoadListIndividusOnStart=reader.ReadBoolean();// bug 15 mai 2009
			}
			if (this._versionSerialisation>2)
			{
				this._comNumberHandkey=reader.ReadInt32();
			}
			if (this._versionSerialisation>3)
			{
				this._serialReaderSpeed=reader.ReadInt32();
			}
			if (this._versionSerialisation>4)
			{
				byte s=reader.ReadByte();
				this.service=(MIVENIX.Service) s;
				// A 0 marker keeps any existing reservation list; 1 replaces it with the list read
				// next.
				if (reader.ReadInt32()==1)
				{
					this.setResa_jours_list(new Resa_jours_list());
					this.resaJoursList().Deserialize(reader);
				}
			}
			if (this._versionSerialisation>5)
			{
				byte s=reader.ReadByte();
				this._serviceResaClosed=(MIVENIX.Service) s;
			}
		}
		#endregion serialisation
		#region help
		public string help_serverAccesType_values
		{
			get
			{
				return this._help_serverAccesType_values;
			}
			// Empty setter, so a value read from the file is discarded and the built-in help text
			// remains.
			set
			{
				
			}
		}
		public string help_commandRelayType_values
		{
			get
			{
				return this._help_commandRelayType_values;
			}
			set
			{
				
			}
		}
		public string help_readerType_values
		{
			get
			{
				return this._help_readerType_values;
			}
			set
			{
				
			}
		}
		public string help_ModeleBadge
		{
			get
			{
				return this._help_ModeleBadge;
			}
			set
			{
				this._help_ModeleBadge=value;
			}
		}
		#endregion
		
		public string getPhotosPath()
		{
			// Photos folder under the application path; getPhotosPathOld returns the other folder
			// name.
			return QUAMERA.QUAMERAFileNameFunctions.AddToApplicationPath("photo");
		}
		public string getPhotosPathOld()
		{
			return QUAMERA.QUAMERAFileNameFunctions.AddToApplicationPath("photos");
		}
		public string getListIndividuFileName()
		{
			return QUAMERA.QUAMERAFileNameFunctions.AddToApplicationPath("listIndividus.obj");
		}
		public static string getApplicationPath()
		{
			return CodePPC.General.Tools.GetApplicationPath();
		}
		public static string addToApplicationPath(string value)
		{
			// Null or empty returns the bare application path, and a leading slash or backslash is
			// appended to it directly; any other value goes to
			// QUAMERAFileNameFunctions.AddToApplicationPath.
			if ((value==null)||(value==""))
				return getApplicationPath();
			if ((value[0]=='\\')||(value[0]=='/'))
				return getApplicationPath()+value;
			return QUAMERA.QUAMERAFileNameFunctions.AddToApplicationPath(value);
		}
		public static bool isModelDalranor()
		{
			// True when the detected Windows CE version is reported as "other".
			return QUAMERA.RalteVanFunctions.getWinCEVersion()==QUAMERA.WinCEVersion.other;
		}
		public bool displaySolde
		{
			set { _displaySolde=value; }
			get { return _displaySolde ; }
		}
		public bool displaySoldeNRepasSeulForStudents
		{
			set { _displaySoldeNRepasSeulForStudents=value; }
			get { return _displaySoldeNRepasSeulForStudents ; }
		}
		public bool displaySoldeStudents
		{
			set { _displaySoldeStudents=value; }
			get { return _displaySoldeStudents ; }
		}


	}

}
