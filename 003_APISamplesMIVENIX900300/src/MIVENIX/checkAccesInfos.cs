using System;
using QUAMERA;
using System.IO;

namespace MIVENIX
{
	/// <summary>
	/// encapsule les informations de retour du contrôle d'accès
	/// </summary>
	public class CheckAccesInfosEventArgs : EventArgs
	{
		private CheckAccesInfos _checkAccesInfos;
		/// <summary>
		/// Retourne les infos d'accés
		/// </summary>
		public CheckAccesInfos checkAccesInfos {get {return _checkAccesInfos;}}

		/// <summary>constructeur par défaut
		/// </summary>
		public CheckAccesInfosEventArgs (CheckAccesInfos v_ca)
		{
			_checkAccesInfos = v_ca;
		}
	}

	/// <summary>
	/// Informations correspondant au retour du contrôle d'accès
	/// </summary>
	public class CheckAccesInfos : QUAMERA.SerializableQUAMERA
	{
		/// <summary>
		/// utilisé pour changer la classe de sérialisation
		/// </summary>
		public static int _versionClassCheckAcces = 6;
		/// <summary>
		/// The instance starts at the class version. Deserialize replaces it with the sender's
		/// version, and Serialize writes exactly the trailing fields of that version. A received
		/// object is therefore re-sent in the version it came in.
		/// </summary>
		private int _versionSerialisation = _versionClassCheckAcces;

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

		/// <summary>
		/// Info reçues en entrée qui ont permis d'initialiser les valeurs de cette classe
		/// </summary>
		private SendCheckAccesInfo _input;

		/// <summary>
		/// Code d'erreur présence ou absence de chaîne correspondant
		/// </summary>
		private codeAcces _codeRetour;

		/// <summary>
		/// Informations personnelles sur l'utilisateur
		/// </summary>
		private IndivInfoBase _individu;

		/// <summary>
		/// Solde Service
		/// </summary>
		private decimal _soldeService;

		/// <summary>
		/// Affichage du solde sur écran
		/// </summary>
		private bool _displaySolde;

		/// <summary>
		/// Montant du prix du menu
		/// </summary>
		private decimal _montantRepas;

		/// <summary>
		/// Montant du prix de la prestation
		/// </summary>
		private decimal _montantPassage;

		/// <summary>
		/// Date de fin théorique des droits
		/// Date limite pour les passages non signés restants en pochettes
		/// </summary>
		private DateTime _finDroits;

		/// <summary>
		/// Crédit repas restant
		/// </summary>
		private int _creditRepas;

		/// <summary>
		/// credit repas insuffisant et service="C_Restauration"
		/// </summary>
		private bool _alarmCreditRepas;

		/// <summary></summary>
		private int _NPhotosMax=-1;
		///<summary>
		/// Solde insuffisant nombre de photos restantes
		/// </summary>
		public int NPhotosMax {
			// -1 means "not set" and falls back to creditRepas. Example: with creditRepas 3 and no
			// value set this returns 3, and setting -1 restores the fallback.
			get { if (_NPhotosMax==-1) return _creditRepas; else return _NPhotosMax;}
			set { _NPhotosMax = value;}
		}

		/// <summary>
		/// Message complémentaire (voir code retour)
		/// </summary>
		private string _message="";

		/// <summary>
		/// Message complémentaire (voir code retour)
		/// de la description <see cref="CheckAccesInfos.message"/> car
		/// message est envoyée lors de l'ouverture du lecteur on ne peut pas
		/// y envoyer de message trop long...
		/// </summary>
		private string _messageLog="";

		/// <summary>
		/// Informations mémoire statut et divers du badge
		/// </summary>
		private BadgeBase _badge;

		/// <summary>
		/// Autorise un passage malgrè tout
		/// Utilisé lors de passage repas
		/// Autorise passage d'une correspondance
		/// </summary>
		private bool _forceAccessAllowed;

		/// <summary>
		/// Nombre de passages pour le lecteur en cours
		/// Utilisé pour les statistiques
		/// </summary>
		private int _countPassageOnReader = -1;

		/// <summary>
		/// Nombre de passages pour le service en cours
		/// Utilisé pour les statistiques
		/// </summary>
		private int _countPassageOnService = -1;

		/// <summary>
		/// Type du service à qui appartient le lecteur  (C_Restauration, C_Dortoir)
		/// </summary>
		private Service _service = Service.C_Restauration;

		/// <summary>date et heure du repas réservé
		/// </summary>
		private DateTime _dateRepasResa;

		/// <summary>
		/// ID du lecteur ayant initialisé cet objet
		/// </summary>
		public int readerId {get 
		{
			// 0 when the object was built without input information.
			if (_input != null) return _input.readerId;
			else return 0;
		}}

		/// <summary>Service
		/// </summary>
		public Service service {get {return _service;} set {_service = value;}}

		/// <summary>heure du serveur
		/// </summary>
		private DateTime _dateheureServeur;

		#region properties
		/// <summary>
		/// sauvegarder ou retourner l'heure serveur
		/// </summary>
		public DateTime dateheureServeur {get {return _dateheureServeur;}set {_dateheureServeur=value;}}
		/// <summary>
		/// retourner ou sauvegarder code d'accès au service
		/// </summary>
		public codeAcces codeRetour {get {return _codeRetour;} set {_codeRetour = value;}}
		/// <summary>
		/// individu sauvegarder ou retourner les informations de l'individu
		/// </summary>
		public IndivInfoBase individu {get {return _individu;} set {_individu = value;}}
		/// <summary>solde service retourner ou sauvegarder
		/// </summary>
		public decimal soldeService {get {return _soldeService;} set {_soldeService = value;}}
		/// <summary>
		/// affichage du solde sur l'écran retourner ou sauvegarder
		/// </summary>
		public bool displaySolde {get {return _displaySolde;} set {_displaySolde = value;}}
		/// <summary>
		/// montant du menu retourner ou sauvegarder
		/// </summary>
		public decimal montantRepas {get {return _montantRepas;} set {_montantRepas = value;}}
		/// <summary>
		/// montant de la prestation retourner ou sauvegarder
		/// </summary>
		public decimal montantPassage {get {return _montantPassage;} set {_montantPassage = value;}}
		/// <summary>
		/// fin des droits retourner ou sauvegarder
		/// </summary>
		public DateTime finDroits {get {return _finDroits;} set {_finDroits = value;}}
		/// <summary>
		/// credit repas retourner ou sauvegarder
		/// </summary>
		public int creditRepas {get {return _creditRepas;} set {_creditRepas = value;}}
		/// <summary>
		/// credit repas insuffisant et service="C_Restauration"
		/// </summary>
		public bool alarmCreditRepas {get {return _alarmCreditRepas;} set {_alarmCreditRepas = value;}}

		/// <summary>
		/// message complémentaire retourner ou sauvegarder
		/// </summary>
		public string message {get {return _message;} set {_message = value;}}
		/// <summary>
		/// message complémentaire à destination du log (version longue de message)
		/// </summary>
		public string messageLog {get {return _messageLog;} set {_messageLog = value;}}
		/// <summary>
		/// informations du badge sauvegarder ou retourner
		/// </summary>
		public BadgeBase badge
		{get {return _badge;} set {_badge = value;}
		}

		/// <summary>
		/// sauvegarder ou retourner forceAccessAllowed
		/// </summary>
		public bool forceAccessAllowed {get {return _forceAccessAllowed;} set { _forceAccessAllowed = value;}}
		/// <summary>Nombre de passages sur le service
		/// </summary>
		public int countPassageOnService {get {return _countPassageOnService;} set { _countPassageOnService = value;}}
		/// <summary>Nombre de passages sur le lecteur
		/// </summary>
		public int countPassageOnReader {get {return _countPassageOnReader;} set { _countPassageOnReader = value;}}
		/// <summary>date et heure du repas réservé
		/// </summary>
		public DateTime dateRepasResa {get {return _dateRepasResa;} set { _dateRepasResa = value;}}

		private string _prestationDes = "";
		/// <summary>sauvegarder ou retourner la désignation de la prestation
		/// </summary>
		public string prestationDes {get {return _prestationDes;} set { _prestationDes = value;}}
	
		private string _codeBarre = "";
		/// <summary>
		/// sauvegarder ou retourner le code barre imprimé sur facture prestation
		/// </summary>
		public string codeBarre {get {return _codeBarre;} set { _codeBarre = value;}}

		private bool _boissonAdd;
		/// <summary>
		/// sauvegarder ou retourner pour savoir si une boisson a été ajoutée à la prestation
		/// </summary>
		public bool boissonAdd {get {return _boissonAdd;} set {_boissonAdd = value;}	}

		/// <summary>informations d'entrée utilisée pour l'initialiser
		/// </summary>
		public SendCheckAccesInfo inputInfos
		{
			get {return _input;}
			set { _input = value;}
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
			// string keep their current values.
			if (value == "" || value == null || value == string.Empty) return;
			Complement c = new Complement (value);
			if (c.keyExists ("montantPassage")) montantPassage = QUAMERAConvert.stringToDecimal (c.getValue("montantPassage"));
			if (c.keyExists ("montantRepas")) montantRepas = QUAMERAConvert.stringToDecimal (c.getValue("montantRepas"));
			if (c.keyExists ("codeBarre")) _codeBarre = c.getValue ("codeBarre");
			if (c.keyExists ("codeBarre"))_codeBarre = c.getValue("codeBarre");
			if (c.keyExists ("boissonAdd")) _boissonAdd = c.getValue("boissonAdd")=="1";
		}

		private string getComplement ()
		{
			Complement c = new Complement ();
			// Zero amounts, an empty codeBarre and a false boissonAdd are not written. A fresh
			// receiver keeps its defaults for missing keys, which are those same values.
			if (montantPassage != 0) c.setValue ("montantPassage", montantPassage.ToString ());
			if (montantRepas != 0) c.setValue ("montantRepas", montantRepas.ToString ());
			if (_codeBarre != "") c.setValue ("codeBarre", _codeBarre);
			if (_boissonAdd) c.setValue ("boissonAdd", QUAMERAConvert.boolToInt (_boissonAdd).ToString ());
			return c.ToString ();
		}
		#endregion
	
		#region variables

		/// <summary>
		/// champ de test sérialisé à partir de la version 2
		/// </summary>
		public string essaiNouveauChamp = "_essaiNouveauChamp";

		#endregion variables

		#region constructeurs
		/// <summary>
		/// constructeur par défaut
		/// </summary>
		public CheckAccesInfos()
		{
			// Initialisé à une date très ancienne
			_finDroits = System.DateTime.Now.AddDays (-1000);
			// Sentinels meaning "undefined": finDroits 1000 days in the past and creditRepas -1.
			// finDroitsExists treats any date older than 900 days as undefined, e.g. today minus
			// 950 days.
			_creditRepas = -1;
		}
	
		/// <summary>constructeur
		/// </summary>
		/// <param name="vinput">Informations d'entrée</param>
		public CheckAccesInfos (SendCheckAccesInfo vinput) : this ()
		{
			_input = vinput;
		}
		/// <summary>
		/// constructeur statut de passage
		/// </summary>
		/// <param name="vpassageInfos"></param>
		public CheckAccesInfos (PassageInfos vpassageInfos) : this ()
		{
			// The passage is turned into input information through the SendCheckAccesInfo copy
			// constructor.
			_input = new SendCheckAccesInfo (vpassageInfos);
		}

		#endregion constructeurs

		#region Serialisable

		/// <summary>
		/// sérialise les valeurs dans le flux
		/// </summary>
		/// <param name="stream"></param>
		public void Serialize(Stream stream)
		{
			// Layout: a fixed header, then an int32 presence flag (1 or 0) before each of individu
			// and badge, then the version-dependent tail.
			int isobjectExists = 1; 
			int isobjectNoExists = 0; 
			BinaryWriter writer = new BinaryWriter (stream);
			writer.Write (_versionSerialisation);
			writer.Write ((int)_codeRetour);
			writer.Write (_displaySolde);

			// The balance travels as a double, so it keeps only double precision. Deserialize
			// converts it back to decimal.
			writer.Write ((double)_soldeService);
			writer.Write (_creditRepas);
			writer.Write (_finDroits.Ticks);
			writer.Write (_forceAccessAllowed);
			writer.Write (_message);
			writer.Write (_countPassageOnReader);
			writer.Write (_countPassageOnService);
			writer.Write (complement);
			// The nested objects write straight to the stream, not through this writer, so
			// whatever the writer holds must reach the stream first to keep the byte order.
			writer.Flush ();

			if (_individu != null)
			{
				writer.Write (isobjectExists);
				_individu.Serialize (stream);
			}
			else
			{
				writer.Write (isobjectNoExists);
			}


			if (_badge != null)
			{
				writer.Write (isobjectExists);
				_badge.Serialize (stream);
			}
			else
			{
				writer.Write (isobjectNoExists);
			}
	
			// Each version appends one field, in increasing version order. A new field needs a
			// higher _versionClassCheckAcces and a matching "> N" block in both Serialize and
			// Deserialize.
			if (_versionSerialisation > 1)
			{
				writer.Write (essaiNouveauChamp);
			}
			if (_versionSerialisation > 2)
			{
				writer.Write ((int)_service);
			}
			if (_versionSerialisation > 3)
			{
				writer.Write (_alarmCreditRepas);
			}
			if (_versionSerialisation > 4)
			{
				writer.Write (_dateRepasResa.Ticks);
			}
			if (_versionSerialisation > 5)
			{
				writer.Write (_dateheureServeur.Ticks);
			}
		}
		/// <summary>
		/// initialise les valeurs à partir du flux
		/// </summary>
		/// <param name="stream"></param>
		public void Deserialize(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			_versionSerialisation = reader.ReadInt32();
			_codeRetour = (codeAcces) reader.ReadInt32();
			_displaySolde = reader.ReadBoolean();
		
			_soldeService = (decimal) reader.ReadDouble();
			_creditRepas = reader.ReadInt32();
			_finDroits = new DateTime (reader.ReadInt64 ());
			_forceAccessAllowed = reader.ReadBoolean ();
			_message = reader.ReadString();
			_countPassageOnReader = reader.ReadInt32();
			_countPassageOnService = reader.ReadInt32();
			complement = reader.ReadString();

			// Only 1 marks a present object. Any other value leaves _individu unchanged, which is
			// null on a fresh instance. The same rule applies to the badge below.
			if (reader.ReadInt32 () == 1)
			{
				_individu = new IndivInfoBase ();
				_individu.Deserialize (stream);
			}

			if (reader.ReadInt32 () == 1)
			{
				_badge = new BadgeBase ();
				_badge.Deserialize (stream);
			}

			if (_versionSerialisation > 1)
			{
				essaiNouveauChamp = reader.ReadString();
			}
			if (_versionSerialisation > 2)
			{
				_service = (Service)reader.ReadInt32();
			}
			if (_versionSerialisation > 3)
			{
				_alarmCreditRepas = reader.ReadBoolean();
			}
			if (_versionSerialisation > 4)
			{
				_dateRepasResa = new DateTime(reader.ReadInt64());
			}
			if (_versionSerialisation > 5)
			{
				_dateheureServeur = new DateTime(reader.ReadInt64());
			}
		}
		#endregion Serializable

		#region outils
		/// <summary>retourne si la date de fin de droits est définie
		/// </summary>
		/// <returns></returns>
		public bool finDroitsExists ()
		{
			// The constructor default sits 1000 days back, so this 900-day threshold separates it
			// from a real date.
			return (_finDroits > System.DateTime.Now.AddDays (-900));
		}

		/// <summary>retourne si le créditRepas est défini
		/// </summary>
		/// <returns></returns>
		public bool creditRepasExists ()
		{
			return (_creditRepas >= 0);
		}

		private string getActivatedStr (bool value)
		{
			if (value) return "activ\u00E9";
			else return "d\u00E9sactiv\u00E9";
		}

		/// <summary>retourne le type du badge (individu - badge jetable - technique) ou 
		/// le nom + prénom si trouvé ou jetable ou technique sinon vide</summary>
		/// <param name="addDivision">true si le nom individu + prénom doit être précédée de la division</param>
		/// <returns></returns>
		public string GetBadgeTypeDisplay_Or_Nomprenom (bool addDivision)
		{
			string retStr = "";
			
			// Priority: the individual's name, then a disposable badge, then a technical badge
			// function. Otherwise, or for a function not listed below, the result is empty.
			if (individu != null && individu.NomPrenom != "") 
			{
				if (addDivision && individu.divisionDes.Length > 0) 
				{
					retStr = individu.divisionDes + " " + individu.NomPrenom;
				} 
				else 
				{
					retStr = individu.NomPrenom;
				}
			} 
			else if (badge != null && badge.Type == BadgeType.BadgeJetable) 
			{
				retStr = "Badge jetable " + badge.num.ToString ();
			} 
			else if (badge != null && badge.Type == BadgeType.BadgeTechnique) 
			{
				switch (badge.Fonction) 
				{
					case BadgeFonction.FB_Compteur:
						retStr = "Compteur"; break;
					case BadgeFonction.FB_LaisserPasser:
						retStr = "Laisser passer"; break;
					case BadgeFonction.FB_ForcerRefus:
						retStr = "Forcer refus"; break;
					case BadgeFonction.FB_EssaiOuverture:
						retStr = "Essai ouverture"; break;
					case BadgeFonction.FB_CleControleDebit:
						retStr = "Contrôle financier"; break;
					case BadgeFonction.FB_CleControleAcces:
						retStr = "Contrôle des horaires"; break;
					case BadgeFonction.FB_CleControleReservation:
						retStr = "Contrôle résa"; break;
				}
			}
			return retStr;
		}

		/// <summary>
		/// initialise des valeurs de test
		/// </summary>
		/// <param name="v_individu"></param>
		/// <param name="v_input"></param>
		public void Test (IndivInfoBase v_individu, SendCheckAccesInfo v_input)
		{
			_individu = v_individu;
			_input = v_input;

			_soldeService = 10.25M;

			_codeRetour = codeAcces.Passage_Autorise;

			_finDroits = DateTime.Now;
		}

		/// <summary>retourne le contenu des paramètres formaté en chaîne de caractères
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			string str = "";
			str += " " + _prestationDes;
			str += " - " + codeAccesStr.toString(_codeRetour);
			if (message != "") str += " - " + message;
			if (_badge != null) str += " - Badge " + _badge.num.ToString ();
			if (_individu != null)
			{
				str += " - Individu : " + _individu.NomPrenom + " - Division : " + _individu.divisionDes;
			} 
			else if (_input != null) 
			{
				str += " - Lecteur : " + _input.readerId;
			}
			// The reservation date is added only for an authorised passage on a reservation
			// service.
			if (codeRetour==codeAcces.Passage_Autorise && _service == Service.C_Reservation) str += " - Repas réservé pour le " + dateRepasResa.ToString ("dd/MM/yy");
			return str;
		}

		/// <summary>
		/// même chose que toString avec formatage pour affichage dans tableau
		/// </summary>
		/// <returns></returns>
		public string ToStringFormat()
		{
			string str = "";

			// Fixed column widths of 12, 12, 22 and 23 keep table rows aligned. messageLog is
			// appended untruncated, and only on a refusal.
			str += QUAMERAString.padRightOrTrunc (_prestationDes, 12);
			
			if (_badge != null) 
			{
                str += " - " + QUAMERAString.padRightOrTrunc (_badge.num.ToString (), 12);
			} 
			else 
			{
                str += " - " + QUAMERAString.padRightOrTrunc ("", 12);
			}

			if (_individu != null)
			{
				str += " - " + QUAMERAString.padRightOrTrunc (_individu.NomPrenom, 22);
			} 
			else if (_badge != null && _badge.Type == BadgeType.BadgeJetable) 
			{
				str += " - " + QUAMERAString.padRightOrTrunc ("Badge jetable", 22);
			} 
			else 
			{
				str += " - " + QUAMERAString.padRightOrTrunc ("", 22);
			}

			if (codeRetour != codeAcces.Passage_Autorise) 
			{
				str += " - " + QUAMERAString.padRightOrTrunc (codeAccesStr.toString(_codeRetour) + " " + message, 23);
				if (messageLog != string.Empty) str += " - " + messageLog;
			} 
			else if (_service == Service.C_Reservation) 
			{
				str += " - Repas réservé pour le " + _dateRepasResa.ToString ("dd/MM/yy");
			}
			if (inputInfos != null)
			{
				// The raw badge read is shown only for unknown, invalid or inapplicable badges,
				// and only when input information exists.
				if (codeRetour == codeAcces.Badge_Inconnu || codeRetour == codeAcces.Badge_Invalide || codeRetour == codeAcces.Badge_Inapplicable )
				{
					str += " - Badge lu : " + inputInfos.badge ;
				}
			}
			return str;
		}

		/// <summary>
		/// pour info détaillées
		/// </summary>
		/// <returns></returns>
		public string ToStringDetail()
		{
			string str = ToString ();
			if (montantPassage > 0) str += " - Mt : " + montantPassage.ToString();
			if (displaySolde) str += " - Solde : " + _soldeService.ToString();
			if (creditRepasExists()) str += " - Crédit repas : " + _creditRepas.ToString();
			if (finDroitsExists()) str += " - Fin de droits : " + _finDroits.ToString ("dd/MM/yy");
			return str;
		}

		/// <summary>
		/// pour info détaillées à afficher sur l'Mivenix, echo comp carPoc
		/// </summary>
		/// <returns></returns>
		public string ToStringSoldeInfo()
		{
			string str = "";
			if (displaySolde) str += " - Solde : " + _soldeService.ToString();
			if (creditRepasExists()) str += " - Crédit repas : " + _creditRepas.ToString();
			if (finDroitsExists()) str += " - Fin de droits : " + _finDroits.ToString ("dd/MM/yy");
			return str;
		}

		/// <summary>
		/// affichage du nombre de passages lecteur / service
		/// </summary>
		/// <returns></returns>
		public string ToStringCompte()
		{
			// Shows -1 for a count that was never set.
			return _countPassageOnReader.ToString() + " / " + _countPassageOnService.ToString();
		}
	
		#endregion

	}
}
