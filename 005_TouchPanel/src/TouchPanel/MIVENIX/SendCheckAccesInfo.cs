/*
 * Describes one check-access request sent to the server: which badge or user, which reader,
 * whether it was keyed manually or forced. It also carries extras such as a forgotten-badge pass,
 * photo count, command serial number and service. Fixed fields are written in binary order, and
 * the extras are packed into one complement string by getComplement and unpacked by setComplement.
 * Several constructors build a request from a badge read, a user ID, a USB reader ident or a
 * recorded PassageInfos; CheckAccesInfos keeps the request and takes its reader from it.
 */
using System;
using System.IO;

namespace MIVENIX
{
	public class SendCheckAccesInfo : QUAMERA.SerializableQUAMERA
	{
        /// <summary>
        /// Starts from the CheckAccesInfos class version; Deserialize overwrites it with the value
        /// read.
        /// </summary>
        private int _versionSerialisation = MIVENIX.CheckAccesInfos._versionClassCheckAcces;

        // Données 
		private string _badge = "" ;
		private int _userId = 0 ;
		private int _readerId = 0 ;
		private int _serialCommandNum = 0 ;
		private bool _isManuel = false ;
		private DateTime _dateTime = DateTime.Now ;
		private bool _forceAccessAllowed = false ;
		private string _badgeOubliPass = "" ;
		private bool _ticketBadge = false;
		/// <summary>
		/// Neither this flag nor dateTime is written by Serialize, so both keep their defaults on
		/// the receiving side.
		/// </summary>
		private bool _isSecours = false ; //Demande d'un passage de sécurs au cas où l'acces sont hors crédit
		// données supplémentaires pour le téléphone
		private bool _isKorrigoEnrol ; // témoin d'enrolement d'un badge et pas de demande de passage
		/// <summary>
		/// The PassageInfos constructor also stores the passage count here.
		/// </summary>
		private int _NPhotos = 0 ; //Quand on se connecte on regarde si il est à jour ==> entre 0 et count
        private int _prestation = 0;
        // permet de savoir si on connait le num complet du badge ou si on a juste les n premiers digits
		private bool _isFullBadgeNum = true ; 
		
        public void setVersionSerialisation(int value)
        {
            _versionSerialisation = value;
        }

        public int getVersionSerialisation()
        {
            return _versionSerialisation;
        }

		public string badge
		{
			get { return _badge ; }
			set { _badge = value ; } 
		}
		
		public int userId
		{
			get { return _userId ; }
			set { _userId = value ; }
		}
				
		public int readerId
		{
			get { return _readerId ; }
			set { _readerId = value ; }
		}

		public int serialCommandNum
		{
			get { return _serialCommandNum ; }
			set { _serialCommandNum = value ; }
		}		
		
		public bool isManuel
		{
			get { return _isManuel ; }
			set { _isManuel = value ; }
		}
		
		public DateTime dateTime
		{
			get { return _dateTime ; }
			set { _dateTime = value ; }
		}
		
		public bool forceAccessAllowed
		{
			get { return _forceAccessAllowed ; }
			set { _forceAccessAllowed = value; }
		}

        public string badgeOubliPass
        {
            get { return _badgeOubliPass; }
            set { _badgeOubliPass = value; }
        }

        public bool ticketBadge
        {
            get { return _ticketBadge; }
            set { _ticketBadge = value; }
        }

        public bool isKorrigoEnrol
        {
            get { return _isKorrigoEnrol; }
            set { _isKorrigoEnrol = value; }
        }

        public int NPhotos
        {
            get { return _NPhotos; }
            set { _NPhotos = value; }
        }


        public bool isSecours
        {
            get { return _isSecours; }
            set { _isSecours = value; }
        }

        public bool isFullBadgeNum
        {
            get { return _isFullBadgeNum; }
            set { _isFullBadgeNum = value; }
        }

        /// <summary>
        /// True when only part of the badge number is known; this is the inverse of isFullBadgeNum.
        /// </summary>
        public bool isBadgeNumClient
        {
            get { return !_isFullBadgeNum; }
        }

        /// <summary>
        /// Reading builds the string from the current fields and writing parses it into them;
        /// Serialize and Deserialize move the extras through it.
        /// </summary>
        public string complement
        {
            get { return getComplement(); }
            set { setComplement(value); }
        }

        public void setComplement(string value)
        {
            // Empty or null input is ignored, and keys absent from a non-empty string leave their
            // fields unchanged.
            if (value == "" || value == null || value == string.Empty)
            {
                return ;
            }
            else
            {
                // traitements
                QUAMERA.Complement comp = new QUAMERA.Complement(value);
                if (comp.keyExists("badgeOubliPass"))
                {
                    this._badgeOubliPass = comp.getValue("badgeOubliPass");
                }
                if (comp.keyExists("NPhotos"))
                {
                    // A numeric extra falls back to 0 when its text does not parse; for example,
                    // NPhotos given as "abc" becomes 0.
                    try
                    {
                        this._NPhotos = int.Parse(comp.getValue("NPhotos"));
                    }
                    catch
                    {
                        this._NPhotos = 0;
                    }
                }
                if (comp.keyExists("isFullBadgeNum"))
                {
                    // A flag is true only for the exact text "1".
                    this._isFullBadgeNum = (comp.getValue("isFullBadgeNum") == "1") ;
                }
                if (comp.keyExists("serialCommandNum"))
                {
                    try
                    {
                        this._serialCommandNum = int.Parse(comp.getValue("serialCommandNum"));
                    }
                    catch
                    {
                        this._serialCommandNum = 0;
                    }
                }
                if (comp.keyExists("ticketBadge"))
                {
                    this._ticketBadge = (comp.getValue("ticketBadge") == "1");
                }
                if (comp.keyExists("prestation"))
                {
                    try
                    {
                        this._prestation = int.Parse(comp.getValue("prestation"));
                    }
                    catch
                    {
                        this._prestation = 0;
                    }
                }
                if (comp.keyExists("isKorrigoEnrol"))
                {
                    this._isKorrigoEnrol = (comp.getValue("isKorrigoEnrol") == "1");
                }
            }
        }

        /// <summary>
        /// construit le complément string à partir des données privées
        /// </summary>
        /// <returns></returns>
        private string getComplement()
        {
            // Every key is written, including zero and empty values, so the receiving side
            // overwrites all seven extras each time.
            QUAMERA.Complement comp = new QUAMERA.Complement();
            comp.setValue("badgeOubliPass", this._badgeOubliPass);
            comp.setValue("NPhotos", this._NPhotos.ToString());
            comp.setValue("serialCommandNum", this._serialCommandNum.ToString());
            comp.setValue("isFullBadgeNum", this._isFullBadgeNum );
            comp.setValue("ticketBadge", QUAMERA.QUAMERAConvert.boolToInt(this._ticketBadge).ToString());
            comp.setValue("prestation", this._prestation.ToString());
            comp.setValue("isKorrigoEnrol", this._isKorrigoEnrol );
            return comp.ToString();
        }


		public SendCheckAccesInfo()  { }

        /// <summary>
        /// Maps a recorded passage into a request: the passage count becomes the photo count and
        /// isForced becomes forceAccessAllowed. isSecours and isFullBadgeNum keep their defaults.
        /// </summary>
        public SendCheckAccesInfo(PassageInfos p)
		{
            _badge = p.badge;
            _NPhotos = p.count;
            _readerId = p.readerID;
            _isManuel = p.isManuel;
            _userId = p.userID;
            _forceAccessAllowed = p.isForced;
            _prestation = p.prestation;
		}

		public SendCheckAccesInfo(string v_badge, int v_readerId)
		{
			_badge = v_badge;
			_readerId	= v_readerId ;
		}
		
		/// <summary>
		/// Chains to the four-argument constructor with forcing turned off.
		/// </summary>
		public SendCheckAccesInfo(int v_userId, int v_readerId, bool v_isManuel)
            : this(v_userId , v_readerId , v_isManuel , false)
		{
		}

		public SendCheckAccesInfo(int v_userId, int v_readerId, bool v_isManuel, bool v_forceAccessAllowed)
		{
			_userId = v_userId;
			_readerId = v_readerId;
			_isManuel = v_isManuel;
			_forceAccessAllowed = v_forceAccessAllowed;
		}

        /// <summary>
        /// constructeur privilégié pour le lecteur USB
        /// </summary>
        /// <param name="ident"></param>
        /// <param name="v_readerID"></param>
        /// <param name="v_isManual"></param>
        /// <param name="isBadgeNumClient"></param>
        public SendCheckAccesInfo(string ident , int v_readerID , bool v_isManual , bool isBadgeNumClient)
        {
            // A manual entry treats ident as a user number, and int.Parse throws if it is not
            // numeric; otherwise ident is kept as the badge text.
            if (v_isManual)
            {
                _userId = int.Parse(ident);
                _forceAccessAllowed = false ;
            }
            else
            {
                _badge = ident ;
            }
            // A client badge number means only part of the number is known, so isFullBadgeNum is
            // cleared.
            if (isBadgeNumClient)
            {
                _isFullBadgeNum = false ;
            }
            _isManuel = v_isManual;
            _readerId = v_readerID;

        }


		/// <summary>
		/// Joins badge, user, reader and manual flag, e.g. "ABC | 0 | 3 | False".
		/// </summary>
		public override string ToString()
		{
			string [] sA = new string[4] ;
			sA[0] = _badge ;
			sA[1] = _userId.ToString() ;
			sA[2] = _readerId.ToString() ;
			sA[3] = this.isManuel .ToString();
			return  String.Join(" | " , sA) ;
		}

		public void Serialize(Stream stream)
		{
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(stream);
            // Always writes the current class version rather than this instance's version. The
            // fixed fields and the complement string follow, in the order Deserialize reads them.
            w.Write(MIVENIX.CheckAccesInfos._versionClassCheckAcces);
            w.Write(this._readerId);
            w.Write(this._badge);
            w.Write(this._userId);
            w.Write(this._isManuel);
            w.Write(this._forceAccessAllowed);
            w.Write(this.complement);
            w.Flush();
		}

		public void Deserialize(Stream stream)
		{
            System.IO.BinaryReader r = new System.IO.BinaryReader(stream);
            // The version is stored but does not change what is read. The fields follow in
            // Serialize's order, and the complement property then fills in the extras.
            this._versionSerialisation = r.ReadInt32();
            this._readerId = r.ReadInt32();
            this._badge = r.ReadString();
            this._userId = r.ReadInt32();
            this._isManuel = r.ReadBoolean();
            this._forceAccessAllowed = r.ReadBoolean();
            this.complement = r.ReadString();
		}

        public int prestation
        {
            get { return _prestation; }
            set { _prestation = value; }
        }
        
	}
}
