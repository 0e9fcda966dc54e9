using System;
using QUAMERA;
using System.IO;

namespace MIVENIX
{
	/// <summary>
	/// Informations envoyées pour une demande de contrôle d'accès.
	/// </summary>
	public class SendCheckAccesInfo : QUAMERA.SerializableQUAMERA
	{
		/// <summary>
		/// Shares CheckAccesInfos._versionClassCheckAcces. Serialize writes that static value
		/// rather than this field, and no field below depends on the version read.
		/// </summary>
		private int _versionSerialisation = CheckAccesInfos._versionClassCheckAcces;

		/// <summary>
		/// initialise la version de sérialisation
		/// </summary>
		/// <param name="value"></param>
		public void setVersionSerialisation (int value)
		{
			_versionSerialisation = value;
		}

		/// <summary>
		/// retourne la version de sérialisation
		/// </summary>
		/// <returns></returns>
		public int getVersionSerialisation ()
		{
			return _versionSerialisation;
		}

		private string _badge = "";
		/// <summary>
		/// code à barre ou badge lu
		/// </summary>
		public string badge
		{
			get {return _badge;}
			set { _badge = value;}
		}

		private int _userId;
		/// <summary>
		/// faudrait pas l'utiliser 
		/// ID de l'utilisateur
		/// </summary>
		public int userId {get {return _userId;} set {_userId = value;}}
		private int _readerId;
		/// <summary>
		/// ID Mivenix du lecteur
		/// </summary>
		public int readerId {get {return _readerId;} set {_readerId = value;}}

		private int _serialCommandNum;
		/// <summary>
		/// numéro de commande série
		/// </summary>
		public int serialCommandNum {get {return _serialCommandNum;} set {_serialCommandNum = value;}}

		private bool _isManuel;
		/// <summary>
		/// Si <see langword="true"/>, contrôle manuel, code utilisateur utilisé
		/// <br>Si <see langword="false"/>, contrôle sur lecteur, badge utilisé</br>
		/// </summary>
		public bool isManuel {get {return _isManuel;} set { _isManuel = value;}}

		private string _badgeOubliPass = "";
		private DateTime _dateTime = DateTime.Now;
		/// <summary>
		/// heure de l'envoi de la commande CheckAcces
		/// </summary>
		public DateTime dateTime
		{
			get {return _dateTime;} set { _dateTime = value;}
		}

		private bool _forceAccessAllowed;
		/// <summary>
		/// Autorise un passage malgrè tout
		/// Utilisé lors de passage repas
		/// Autorise passage d'une correspondance
		/// </summary>
		public bool forceAccessAllowed
		{
			get {return _forceAccessAllowed;} set { _forceAccessAllowed = value;}
		}


		/// <summary></summary>
		public string badgeOubliPass
		{
			get {return _badgeOubliPass;} set { _badgeOubliPass = value;}
		}

		/// <summary> Indique si le passage est du à un badge jetable </summary>
		private bool _ticketBadge = false;
		/// <summary></summary>
		public bool ticketBadge
		{
			get {return _ticketBadge;} set { _ticketBadge = value;}
		}

		/// <summary>
		/// Si Korrigo en mode enrolement de la prestation on force la prise
		/// systématique des photos sauf si isManuel alors NPhotos doit toujours
		/// être à 0
		/// </summary>
		private bool _isKorrigoEnrol = false;
		/// <summary></summary>
		public bool isKorrigoEnrol
		{
			get {return _isKorrigoEnrol;} set { _isKorrigoEnrol = value;}
		}



		private int _NPhotos=0;
		///<summary>
		/// permet de savoir combien de fois la vérification a déjà eu lieu
		/// il commence à 0, après on effectue un test de la fin de droits
		/// </summary>
		public int NPhotos
		{
			get {return _NPhotos;} set {_NPhotos = value;}
		}

		/// <summary>
		/// Utilisé avec isManuel
		/// </summary>
		public bool isSecours
		{
			get {return _isManuel;} set {_isManuel = value;}
		}

		private bool _isFullBadgeNum = true;
		/// <summary>
		/// Indique si le badge transmis est le numéro complet
		/// </summary>
		public bool isFullBadgeNum
		{
			get {return _isFullBadgeNum;} set {_isFullBadgeNum = value;}
		}

		/// <summary>
		/// Indique si le badge transmis est un numéro client
		/// </summary>
		public bool isBadgeNumClient
		{
			// The inverse of isFullBadgeNum, with no field of its own.
			get {return !_isFullBadgeNum;}
		}

		/// <summary>
		/// complément
		/// </summary>
		public string complement
		{
			get { return getComplement ();}
			set { setComplement (value);}
		}

		/// <summary>
		/// charge les valeurs du complément
		/// </summary>
		/// <param name="value"></param>
		public void setComplement (string value)
		{
			// A null or empty value leaves every property as it is, and keys missing from the
			// string keep their current values. A number that does not parse falls back to 0, e.g.
			// NPhotos "abc" gives 0. The booleans are true only for the exact text "1".
			if (value == "" || value == null || value == string.Empty) return;
			Complement c = new Complement (value);
			if (c.keyExists ("badgeOubliPass")) badgeOubliPass = c.getValue("badgeOubliPass");
			if (c.keyExists ("NPhotos")) 
			{ try {NPhotos = int.Parse(c.getValue("NPhotos"));} catch {NPhotos=0;}}
			if (c.keyExists ("isFullBadgeNum")) isFullBadgeNum = c.getValue("isFullBadgeNum")=="1";
			if (c.keyExists ("serialCommandNum")) 
			{ try {serialCommandNum = int.Parse(c.getValue("serialCommandNum"));} catch {serialCommandNum=0;}}
			if (c.keyExists ("ticketBadge")) ticketBadge = c.getValue("ticketBadge") == "1";
			if (c.keyExists ("prestation")) 
			{ try {prestation = int.Parse(c.getValue("prestation"));} catch {prestation=0;}}
			if (c.keyExists ("isKorrigoEnrol")) isKorrigoEnrol = c.getValue("isKorrigoEnrol") == "1";
		}

		/// <summary>
		/// Every key is always written, defaults included, so the receiver's setComplement sets
		/// each of them. isFullBadgeNum and isKorrigoEnrol go to Complement.setValue as bool, while
		/// ticketBadge goes through boolToInt.
		/// </summary>
		private string getComplement ()
		{
			Complement c = new Complement ();
			c.setValue ("badgeOubliPass", badgeOubliPass);
			c.setValue ("NPhotos", NPhotos.ToString ());
			c.setValue ("serialCommandNum", serialCommandNum.ToString ());
			c.setValue ("isFullBadgeNum", isFullBadgeNum);
			c.setValue ("ticketBadge", QUAMERAConvert.boolToInt (ticketBadge).ToString ());
			c.setValue ("prestation", prestation.ToString ());
			c.setValue ("isKorrigoEnrol", isKorrigoEnrol);
			return c.ToString ();
		}

		#region constructeurs
		/// <summary>
		/// constructeur par défaut
		/// </summary>
		public SendCheckAccesInfo ()
		{
		}
		/// <summary>
		/// constructeur par copie de <see cref="PassageInfos"/>
		/// </summary>
		/// <param name="p">Le <see cref="PassageInfos"/> pour réaliser la copie</param>
		public SendCheckAccesInfo (PassageInfos p)
		{
			_badge = p.badge;
			// The passage counter becomes NPhotos. jourHeure and isSecours are not copied, and
			// dateTime keeps the construction time.
			_NPhotos = p.count;
			_readerId = p.readerID;
			_isManuel = p.isManuel;
			_userId = p.userID;
			_forceAccessAllowed = p.isForced;
			_prestation = p.prestation;
		}
		/// <summary>constructeur à partir du badge utilisé dans un passage en lecteur
		/// l'heure de création sera stockée dans la propriété <see cref="dateTime"/>
		/// </summary>
		/// <param name="v_badge">Le badge utilisé</param>
		/// <param name="v_readerId">ID du lecteur</param>
		public SendCheckAccesInfo (string v_badge, int v_readerId)
		{
			_badge = v_badge;
			_readerId = v_readerId;
		}

		/// <summary> constructeur à partir de l'ID utilisateur ou du badge passé 
		/// en passage manuel isManuel = true </summary>
		/// <param name="v_userId">ID utilisateur</param>
		/// <param name="v_readerId">ID du lecteur</param>
		/// <param name="v_isManuel">false si passage avec badge, true si passage manuel</param>
		public SendCheckAccesInfo (int v_userId, int v_readerId, bool v_isManuel)
		 : this (v_userId, v_readerId, v_isManuel, false)
		{}

		/// <summary> constructeur à partir de l'ID utilisateur ou du badge passé 
		/// en passage manuel isManuel = true </summary>
		/// <param name="v_userId">ID utilisateur</param>
		/// <param name="v_readerId">ID du lecteur</param>
		/// <param name="v_forceAccessAllowed">Une fois seulement</param>
		/// <param name="v_isManuel">false si passage avec badge, true si passage manuel</param>
		public SendCheckAccesInfo (int v_userId, int v_readerId, bool v_isManuel, bool v_forceAccessAllowed)
		{
			_userId = v_userId;
			_readerId = v_readerId;
			_isManuel = v_isManuel;
			_forceAccessAllowed = v_forceAccessAllowed;
		}

		/// <summary>
		/// Constructeur permettant d'simplifier lors de SAV
		/// </summary>
		/// <param name="ident">représente la saisie de l'opérateur
		/// si isManual vaut true alors ident représente le userID
		/// si isManual vaut false alors ident représente le badge</param>
		/// <param name="v_readerID"></param>
		/// <param name="v_isManual"></param>
		/// <param name="isBadgeNumClient"></param>
		public SendCheckAccesInfo (string ident, int v_readerID, bool v_isManual, bool isBadgeNumClient)
		{
			if (v_isManual) 
			{
				// In manual mode ident must be an integer, otherwise int.Parse throws and no
				// object is built. The badge stays empty.
				_userId = int.Parse(ident);
				_forceAccessAllowed = false;
			} 
			else 
			{
				_badge = ident;
			}
			// When isBadgeNumClient is false, _isFullBadgeNum keeps its default of true.
			if (isBadgeNumClient) _isFullBadgeNum = false;
			_isManuel = v_isManual;
			_readerId = v_readerID;
		}
		#endregion

		/// <summary>retourne le contenu des paramètres formaté en chaîne de caractères
		/// </summary>
		/// <returns></returns>
		public override string ToString ()
		{
			// Only badge, user, reader and isManuel are shown. Complement fields are left out.
			string[] values = new string[] {_badge, _userId.ToString (), _readerId.ToString (), isManuel.ToString ()};
			return string.Join (" | ", values);
		}

		/// <summary>
		/// sérialise les valeurs dans le flux
		/// </summary>
		/// <param name="stream"></param>
		public void Serialize(Stream stream)
		{
			// Fixed binary fields come first, and the complement string comes last. Extra values
			// travel in the complement, so adding one does not change the binary layout.
			BinaryWriter writer = new BinaryWriter (stream);
			writer.Write (CheckAccesInfos._versionClassCheckAcces);
			writer.Write (_readerId);
			writer.Write (_badge);
			writer.Write (_userId);
			writer.Write (_isManuel);

			writer.Write (_forceAccessAllowed);
			writer.Write (complement);

			writer.Flush ();
		}

		/// <summary>
		/// initialise les valeurs à partir du flux
		/// </summary>
		/// <param name="stream"></param>
		public void Deserialize (Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			_versionSerialisation = reader.ReadInt32();
			_readerId = reader.ReadInt32();
			_badge = reader.ReadString();
			_userId = reader.ReadInt32();
			_isManuel = reader.ReadBoolean();

			_forceAccessAllowed = reader.ReadBoolean();
			// Assigning complement runs setComplement, which spreads the parsed values into the
			// properties.
			complement = reader.ReadString();
		}

		private int _prestation;
		///<summary>
		/// prestation
		/// </summary>
		public int prestation { get { return _prestation; } set { _prestation = value; }}
	}
}
