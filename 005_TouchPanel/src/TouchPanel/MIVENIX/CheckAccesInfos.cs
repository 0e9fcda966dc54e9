/*
 * Carries the answer to one check-access request: the access code, the individual and badge found,
 * balance, meal credit, end of rights, passage counters and messages, along with the request
 * itself in inputInfos. Serialize and Deserialize follow a fixed field order, then optional nested
 * individu and badge objects, then fields gated by the version number, so both sides must agree on
 * that version. Amounts, barcode and drink flag travel inside one complement string that
 * getComplement builds and setComplement parses. The ToString variants build log and display lines
 * from the same fields, and CheckAccesInfosEventArgs wraps an instance for events.
 */
using System;
using System.IO;

namespace MIVENIX
{
	/// <summary>
	/// Event argument wrapping one CheckAccesInfos, set once in the constructor and exposed
	/// read-only through checkAccesInfos.
	/// </summary>
	public class CheckAccesInfosEventArgs : EventArgs
	{
		private CheckAccesInfos _checkAccesInfos ;
		public CheckAccesInfos checkAccesInfos
		{
			get { return _checkAccesInfos ; }
		}

		public CheckAccesInfosEventArgs(CheckAccesInfos v_ca)
		{
			_checkAccesInfos = v_ca ;
		}
	}


	public class CheckAccesInfos : QUAMERA.SerializableQUAMERA
	{
        // structure de l'info retournée
        private int _versionSerialisation = MIVENIX.CheckAccesInfos._versionClassCheckAcces;

        // caractéristique de la demande de check acces qui a lancé le check acces
        private SendCheckAccesInfo _input;

        // caractéristiques de l'info
        private codeAcces _codeRetour ;
        private IndivInfoBase _individu = null;
        private decimal _soldeService  ;
        private bool _displaySolde = false ;
        private decimal _montantRepas ;
        private decimal _montantPassage ;
        /// <summary>
        /// A date 1000 days in the past stands for no end of rights. finDroitsExists treats
        /// anything not later than 900 days ago as absent, so this default is never displayed.
        /// </summary>
        private DateTime _finDroits = DateTime.Now.AddDays(-1000);
        /// <summary>
        /// -1 means no meal credit; both creditRepasExists and the NPhotosMax fallback depend on
        /// this sentinel.
        /// </summary>
        private int _creditRepas = -1;
        private bool _alarmCreditRepas = false; // vrai si la raison de refus est : credit repas etait à 0
        private BadgeBase _badge = null ;
        private bool _forceAccessAllowed = false ;
        private string _message = "" ;
        private string _messageLog = "";
        private int _countPassageOnReader = -1 ;
        private int _countPassageOnService = -1 ;
        /// <summary>
        /// Left at -1, this makes NPhotosMax fall back to creditRepas.
        /// </summary>
        private int _NPhotosMax = -1; // nombre de photos max autorisé
        private DateTime _dateRepasResa = new DateTime();
        private Service _service = Service.C_Restauration;
        private DateTime _dateheureServeur = new DateTime();
        private string _prestationDes = "";
        private string _codeBarre = "";
        private bool _boissonAdd = false ;

        public void setVersionSerialisation(int value)
        {
            _versionSerialisation = value;
        }

        public int getVersionSerialisation()
        {
            return _versionSerialisation;
        }

		public codeAcces codeRetour
		{
			get { return _codeRetour ; }
			set { _codeRetour = value ; }
		}
		
		public IndivInfoBase individu
		{
			get { return _individu ; }
			set { _individu = value ; }
		}

        public decimal soldeService
		{
			get { return _soldeService ; }
			set { _soldeService = value ; }
		}

        public bool displaySolde
        {
            get { return _displaySolde; }
            set { _displaySolde = value; }
        }

        public decimal montantRepas
		{
			get { return _montantRepas ; }
			set { _montantRepas = value ; }
		}
		
		public decimal montantPassage
		{
			get { return _montantPassage ; }
			set { _montantPassage = value ; }
		}

		public DateTime finDroits
		{
			get { return _finDroits ; }
			set { _finDroits = value ; }
		}

        public int creditRepas
		{
			get { return _creditRepas ; }
			set { _creditRepas = value ; }
		}

        public bool alarmCreditRepas
        {
            get { return _alarmCreditRepas; }
            set { _alarmCreditRepas = value; }
        }

        public int NPhotosMax
        {
            // For example, with _NPhotosMax still at -1 and creditRepas at 5 this returns 5; once
            // set to 2 it returns 2.
            get { return (_NPhotosMax == -1)?_creditRepas:_NPhotosMax ; }
            set { _NPhotosMax = value ; }
        }

        public string message
		{
			get { return _message ; }
			set { _message = value ; }
		}

        public string messageLog
        {
            get { return _messageLog; }
            set { _messageLog = value; }
        }

		public BadgeBase badge
		{
			get { return _badge ; }
			set { _badge = value ; }
		}

		public bool forceAccessAllowed
		{
			get { return _forceAccessAllowed ; }
			set { _forceAccessAllowed = value ; }
		}

		public int countPassageOnService
		{
			get { return _countPassageOnService ; }
			set { _countPassageOnService = value ; }
		}

		public int countPassageOnReader
		{
			get { return _countPassageOnReader ; }
			set { _countPassageOnReader = value ; }
		}

		public DateTime dateRepasResa
		{
			get { return _dateRepasResa ; }
			set { _dateRepasResa = value ; }
		}

        /// <summary>
        /// Comes from the attached request, and is 0 when no request is attached.
        /// </summary>
        public int readerId
		{
            get
            {
                if (_input != null)
                {
                    return _input.readerId;
                }
                else
                {
                    return 0;
                }
            }
		}

		public Service service
		{
			get { return _service ; }
			set { _service = value ; }
		}
		
		public DateTime dateheureServeur
		{
			get { return _dateheureServeur ; }
			set { _dateheureServeur = value ; }
		}
		
		public string prestationDes
		{
			get { return _prestationDes ; }
			set { _prestationDes = value ; }
		}

		public string codeBarre
		{
			get { return _codeBarre ; }
			set { _codeBarre = value ; }
		}

		public bool boissonAdd
		{
			get { return _boissonAdd ; }
			set { _boissonAdd = value ; }
		}

        public SendCheckAccesInfo inputInfos
		{
			get { return _input ; }
			set { _input = value ; }
		}

		/// <summary>
		/// This is not a stored field. Reading builds the string from the current values and
		/// writing parses it into them, which is how Serialize and Deserialize carry
		/// montantPassage, montantRepas, codeBarre and boissonAdd.
		/// </summary>
		public string complement
		{
			get { return this.getComplement() ; }
			set { this.setComplement(value) ; }
		}

        public void setComplement(string value)
        {
            // An empty or null complement changes nothing. Keys missing from a non-empty
            // complement also leave their fields as they were.
            if (value == "" || value == null || value == string.Empty)
            {
                return ;
            }
            else
            {
                // traitements
                QUAMERA.Complement comp = new QUAMERA.Complement(value);
                if (comp.keyExists("montantPassage"))
                {
                    this.montantPassage = QUAMERA.QUAMERAConvert.stringToDecimal(comp.getValue("montantPassage"));
                }
                if (comp.keyExists("montantRepas"))
                {
                    this.montantRepas = QUAMERA.QUAMERAConvert.stringToDecimal(comp.getValue("montantRepas"));
                }
                if (comp.keyExists("codeBarre"))
                {
                    this._codeBarre = comp.getValue("codeBarre");
                }
                if (comp.keyExists("codeBarre"))
                {
                    this._codeBarre = comp.getValue("codeBarre");
                }
                if (comp.keyExists("boissonAdd"))
                {
                    // Only the exact text "1" counts as true.
                    this._boissonAdd = comp.getValue("boissonAdd") == "1";
                }
            }
        }

        /// <summary>
        /// construit le complément string à partir des données privées
        /// </summary>
        /// <returns></returns>
        private string getComplement()
        {
            QUAMERA.Complement comp = new QUAMERA.Complement();
            // Zero amounts, an empty barcode and a false drink flag are left out, so the matching
            // fields keep whatever value the reading side already has.
            if (this.montantPassage != 0)
            {
                comp.setValue("montantPassage", this.montantPassage.ToString());
            }
            if (this.montantRepas != 0)
            {
                comp.setValue("montantRepas", this.montantRepas.ToString());
            }
            if (this._codeBarre != "")
            {
                comp.setValue("codeBarre", this._codeBarre );
            }
            if (this._boissonAdd)
            {
                comp.setValue("boissonAdd", QUAMERA.QUAMERAConvert.boolToInt( this._boissonAdd).ToString());
            }
            return comp.ToString();
        }


        /// <summary>
        /// pour les champs ajoutés dans les nouvelles versions
        /// </summary>
        public string essaiNouveauChamp = "_essaiNouveauChamp";

		/// <summary>
		/// Repeats the field defaults for end of rights and meal credit; finDroitsExists and
		/// creditRepasExists both treat these as absent.
		/// </summary>
		public CheckAccesInfos()
		{
			_finDroits = DateTime.Now.AddDays(-1000);
			_creditRepas = -1;
		}
		
		public CheckAccesInfos(SendCheckAccesInfo vinput) : this()
		{
			_input = vinput ;
		}

        /// <summary>
        /// Rebuilds the request from a recorded passage through SendCheckAccesInfo's PassageInfos
        /// constructor.
        /// </summary>
        public CheckAccesInfos(PassageInfos vpassageInfos)
            : this()
		{            _input = new SendCheckAccesInfo(vpassageInfos);
		}

		public void Serialize(Stream stream)
		{
            int iTrue = 1 ;
            int iFalse = 0 ;
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(stream);

            
            // The instance's own version goes first. The same value decides below which trailing
            // fields are written, so a reader that follows it stays aligned.
            w.Write(this._versionSerialisation);
            w.Write((int)_codeRetour);
            w.Write(_displaySolde);
            // The balance travels as a double, so it goes through a decimal-to-double conversion
            // and back on the other side.
            w.Write((double)_soldeService);
            w.Write(_creditRepas);
            // Only the ticks are written, and Deserialize rebuilds the date from them.
            w.Write(_finDroits.Ticks);
            w.Write(_forceAccessAllowed);
            w.Write(_message);
            w.Write(_countPassageOnReader);
            w.Write(_countPassageOnService);
            w.Write(this.complement);
            // Flushes the writer before the nested objects write directly to the same stream.
            w.Flush();
            // Each nested object is preceded by an int flag, 1 when present and 0 when null, which
            // Deserialize checks before building the object.
            if (this._individu != null)
            {
                w.Write(iTrue);
                this._individu.Serialize(stream);
            }
            else
            {
                w.Write(iFalse);
            }
            if (this._badge != null)
            {
                w.Write(iTrue);
                this._badge .Serialize(stream);
            }
            else
            {
                w.Write(iFalse);
            }
            // Each higher version appends one more field after the previous ones: above 1
            // essaiNouveauChamp, above 2 the service, above 3 the credit alarm, above 4 the
            // reservation date, above 5 the server date and time. For example, a version-3 stream
            // ends with the service.
            if (this._versionSerialisation > 1)
            {
                w.Write(this.essaiNouveauChamp);
            }
            if (this._versionSerialisation > 2)
            {
                w.Write((int)this._service);
            }
            if (this._versionSerialisation > 3)
            {
                w.Write(this._alarmCreditRepas);
            }
            if (this._versionSerialisation > 4)
            {
                w.Write(this._dateRepasResa.Ticks);
            }
			
            if(this._versionSerialisation > 5)
            {
                w.Write(this._dateheureServeur.Ticks);
            }
			
            
        }

		public void Deserialize(Stream stream)
		{
            int iTest = 0;
            System.IO.BinaryReader r = new System.IO.BinaryReader(stream);
            // The version read here replaces the instance's own and decides which trailing fields
            // are read below, mirroring Serialize.
            this._versionSerialisation = r.ReadInt32();
            this._codeRetour = (codeAcces)r.ReadInt32();
            this._displaySolde = r.ReadBoolean();
            this._soldeService = (decimal)r.ReadDouble();
            this._creditRepas = r.ReadInt32();
            this._finDroits = new System.DateTime(r.ReadInt64());
            this._forceAccessAllowed = r.ReadBoolean();
            this._message = r.ReadString();
            this._countPassageOnReader = r.ReadInt32();
            this._countPassageOnService = r.ReadInt32();
            // Assigning through the property runs setComplement, which fills the amounts, barcode
            // and drink flag from the string.
            this.complement = r.ReadString();
            iTest = r.ReadInt32();
            // Any flag other than 1 leaves _individu as it was, which is null on a fresh instance.
            if (iTest == 1)
            {
                this._individu = new IndivInfoBase();
                this._individu.Deserialize(stream);
            }
            iTest = r.ReadInt32();
            if (iTest == 1)
            {
                this._badge = new BadgeBase();
                this._badge.Deserialize(stream);
            }
            if (this._versionSerialisation > 1)
            {
                this.essaiNouveauChamp = r.ReadString();
            }
            if (this._versionSerialisation > 2)
            {
                this._service = (MIVENIX.Service)r.ReadInt32();
            }
            if (this._versionSerialisation > 3)
            {
                this._alarmCreditRepas = r.ReadBoolean();
            }
            if (this._versionSerialisation > 4)
            {
                this._dateRepasResa = new System.DateTime(r.ReadInt64());
            }

            if (this._versionSerialisation > 5)
            {
                this._dateheureServeur = new System.DateTime(r.ReadInt64());
            }
			
            }


        /// <summary>
        /// True only for a real end date, because the default (1000 days back) is older than the
        /// 900-day threshold.
        /// </summary>
        public bool finDroitsExists()
        {
            return (_finDroits > DateTime.Now.AddDays(-900));
        }

        public bool creditRepasExists()
        {
            // The default of -1 means no credit.
            return (_creditRepas >= 0);
        }

        private string getActivatedStr(bool value)
        {
            if (value)
            {
                return "activé";
            }
            else
            {
                return "désactivé";
            }
        }

        /// <summary>
        /// donne le type de badge ou le nom de l'individu , avec ou sans la division en plus
        /// </summary>
        /// <param name="addDivision"></param>
        /// <returns></returns>
        public string GetBadgeTypeDisplay_Or_Nomprenom(bool addDivision)
        {
            // Picks the first case that applies. First comes the individual's name, with the
            // division in front when asked for and not empty. Next comes "Badge jetable" with the
            // badge number, then a label for a technical badge's function. Otherwise the result is
            // an empty string, including for a technical function not listed in the switch.
            string retour = "";
            if ((this.individu != null) && (this.individu.NomPrenom != "") )
            {
                if (addDivision && (this.individu.divisionDes.Length > 0) )
                {
                    retour = this.individu.divisionDes + " " + this.individu.NomPrenom;
                }
                else
                {
                    retour = this.individu.NomPrenom;
                }
            }
            else if ((this.badge != null) && (this.badge.Type == BadgeType.BadgeJetable) )
            {
                retour = "Badge jetable " + this.badge.num.ToString();
            }
            else if ((this.badge != null) && (this.badge.Type == BadgeType.BadgeTechnique))
            {
                switch (this.badge.Fonction)
                {
                    case BadgeFonction.FB_Compteur:
                        retour = "Compteur";
                        break;
                    case BadgeFonction.FB_LaisserPasser:
                        retour = "Laisser passer";
                        break;
                    case BadgeFonction.FB_ForcerRefus:
                        retour = "Forcer refus";
                        break;
                    case BadgeFonction.FB_EssaiOuverture:
                        retour = "Essai ouverture";
                        break;
                    case BadgeFonction.FB_CleControleDebit:
                        retour = "Contrôle financier";
                        break;
                    case BadgeFonction.FB_CleControleAcces:
                        retour = "Contrôle des horaires";
                        break;
                    case BadgeFonction.FB_CleControleReservation:
                        retour = "Contrôle résa";
                        break;
                }
            }
            return retour;
        }


		/// <summary>
		/// Fills the instance with the given individual and request, a balance of 10.25, an
		/// authorised access code and an end of rights set to now.
		/// </summary>
		public void Test(IndivInfoBase v_individu , SendCheckAccesInfo v_input)
		{
			this._individu = v_individu ;
			_input = v_input ;
			_soldeService = 10.25M ;
			_codeRetour = codeAcces.Passage_Autorise ;
			this._finDroits = DateTime.Now ;
		}


		override public string ToString()
		{
            // Builds a line of the form prestation, code text, message, badge number, then
            // individual and division. The reader is added only when there is no individual, and
            // the reservation date only for an authorised passage on the reservation service.
            string s = "";
            s = s + " " + this._prestationDes;
			s = s + " - " + codeAccesStr.toString(this._codeRetour );
            if (this.message != "")
            {
                s = s + " - " + this.message;
            }
			if (this._badge != null)
			{
				s = s + " - Badge " + this._badge.num ;
			}
			if (this._individu != null)
			{
				s = s + " - Individu : " + this._individu.NomPrenom + " - Division : " + this._individu.divisionDes;
			}
			else if (this._input != null)
			{
				s = s + " - Lecteur : " + this._input.readerId ;
			}
			if ((this.codeRetour == MIVENIX.codeAcces.Passage_Autorise) && (this.service == MIVENIX.Service.C_Reservation))
				{
					s = s + " - Repas réservé pour le " + this.dateRepasResa.ToString("dd/MM/yy");
				}
			return s;
		}

        public string ToStringFormat()
        { 
            string s = "";
            // Columns go through padRightOrTrunc with fixed widths: 12 for the service label, 12
            // for the badge number, 22 for the name and 23 for the refusal text.
            s += QUAMERA.QUAMERAString.padRightOrTrunc(this._prestationDes , 12);
            if (this._badge != null)
            {
                s = s + " - " + QUAMERA.QUAMERAString.padRightOrTrunc(this._badge.num.ToString(), 12);
            }
            else
            {
                s = s + " - " + QUAMERA.QUAMERAString.padRightOrTrunc("" , 12);
            }
            if (this._individu != null)
            {
                s = s + " - " + QUAMERA.QUAMERAString.padRightOrTrunc(this._individu.NomPrenom, 22);
            }
            else if ( (this._badge != null) &&  (this._badge.Type == BadgeType.BadgeJetable) )
            {
                s = s +" - " + QUAMERA.QUAMERAString.padRightOrTrunc("Badge jetable", 22);
            }
            else
            {
                s = s + " - " + QUAMERA.QUAMERAString.padRightOrTrunc("", 22);
            }
            // A refusal shows its code text and message, plus messageLog when it is set; an
            // authorised reservation shows the meal date instead.
            if (this._codeRetour != codeAcces.Passage_Autorise)
            {
                s = s + " - " + QUAMERA.QUAMERAString.padRightOrTrunc(codeAccesStr.toString(this._codeRetour) + " " + message, 23);
                if (this.messageLog != string.Empty)
                {
                    s = s + " - " + this.messageLog ;
                }
            }
            else if (this._service == Service.C_Reservation)
            {
                s = s + " - Repas réservé pour le " + this._dateRepasResa.ToString("dd/MM/yy");
            }
            if (this.inputInfos != null)
            {
                // For unknown, invalid or inapplicable badges, the raw badge text from the request
                // is appended.
                if ((this.codeRetour == codeAcces.Badge_Inconnu) || (this.codeRetour == codeAcces.Badge_Invalide) || (this.codeRetour == codeAcces.Badge_Inapplicable))
                {
                    s = s + " - Badge lu : " + this.inputInfos.badge ;
                }
            }

            return s;
        }

        public string ToStringDetail()
        {
            // Starts from ToString and appends the amount when it is positive. Balance, meal
            // credit and end of rights follow, each only when shown or present.
            string s = ToString();
            if (this.montantPassage > 0)
            {
                s = s + " - Mt : " + this.montantPassage;
            }
            if (displaySolde)
            {
                s = s + " - Solde : " + this._soldeService.ToString();
            }
            if (this.creditRepasExists())
            {
                s = s + " - Crédit repas : " + this._creditRepas.ToString();
            }
            if (this.finDroitsExists())
            {
                s = s + " - Fin de droits : " + this._finDroits.ToString("dd/MM/yy");
            }
            return s;
        }

        public string ToStringSoldeInfo()
        {
            // Same tail as ToStringDetail, without the leading ToString and amount; returns an
            // empty string when none of the parts applies.
            string s = "";
            if (displaySolde)
            {
                s = s + " - Solde : " + this._soldeService.ToString();
            }
            if (this.creditRepasExists())
            {
                s = s + " - Crédit repas : " + this._creditRepas.ToString();
            }
            if (this.finDroitsExists())
            {
                s = s + " - Fin de droits : " + this._finDroits.ToString("dd/MM/yy");
            }
            return s;
        }

        public string ToStringCompte()
        {
            // Reader count, then service count, e.g. "4 / 37"; -1 appears when a count was never
            // set.
            return this._countPassageOnReader.ToString() + " / " + this._countPassageOnService.ToString() ;
        }

        /// <summary>
        /// Default version for new CheckAccesInfos and SendCheckAccesInfo instances, and the value
        /// SendCheckAccesInfo.Serialize always writes. A new trailing field needs a matching
        /// version test in both Serialize and Deserialize here.
        /// </summary>
        public static int _versionClassCheckAcces = 6;
	}



}
