/*
 * Defines the base peripheral: an id, name, type, service, connection info, connection timestamps
 * and a state. Changing the state raises OnStateChange, carrying both the old and the new value.
 * ReaderBase adds per-reader display flags, and static helpers fall back to shared general flags
 * when given a null reader. The remaining classes are event-argument carriers for state changes,
 * strings and badge reads. Virtual hooks for ini loading and saving, testing and connection info
 * let derived peripherals plug in their own behaviour.
 */
using System;

using QUAMERA;

namespace MIVENIX
{
    public class Periph
    {
        public enum type
        {
            JKP, HC96, HC97, SOG, Imp_Ticket, Stylo_Symbol, Stylo_Formula, Lect_Cheque_Dassault,
            Lect_Cheque_Monetel, Platine, Compteur, PCCaf, Lect_Cheque_Ingenico, Lect_carte_puce,
            HandKey, Prox, ComPortIn, handKey_RS232, HC2008, HC97_2_prestations,
            Prox_STID_BiTechno, Prox_STID_Applicam, MyFare_STID_RS232, TouchPanel
        };
		
        /// <summary>
        /// Raised only from the state setter, and only when the new state differs from the current
        /// one.
        /// </summary>
        public event System.EventHandler<StateChangeEventArgs> OnStateChange;
		protected int _id;
        protected type _type;
        protected States _state;

        protected string _name = "";
        protected DateTime _lastConnection;
        protected DateTime _lastConnectedOK;
        /// <summary>
        /// Every peripheral starts in the C_Restauration service until the service property is set.
        /// </summary>
        protected Service _service = Service.C_Restauration;
        protected string _connexionInfo = "";

        /// <summary>
        /// The null check lets a state change happen with no subscriber. Derived classes can
        /// override this to react before or instead of raising the event.
        /// </summary>
        protected virtual void StateChange(StateChangeEventArgs e)
        {
            if (OnStateChange != null)
                OnStateChange(this, e);
        }
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
		public Service service { get { return _service; } set { _service = value; } }
        public type typePeriph
        {
            get { return _type; }
            set { _type = value; }
        }
        public DateTime lastConnection
        {
            get { return _lastConnection; }
            set { _lastConnection = value; }
        }
        public DateTime lastConnectedOK { get { return _lastConnectedOK; } set { _lastConnectedOK = value; } }
        public string connexionInfo
        {
            get { return _connexionInfo; }
            // Goes through the virtual setconnexionInfo so a derived peripheral can parse or apply
            // the value; the base version only stores it.
            set { setconnexionInfo(value); }
        }
        protected virtual void setconnexionInfo(string value) { _connexionInfo = value; }
        public States state
        {
            get { return _state; }
            set
            {
                // Assigning the current state again raises nothing. The old state is captured
                // before the overwrite so the event can report both values.
                if (value != _state)
                {
                    States oldState = _state;
                    _state = value;
                    StateChange(new StateChangeEventArgs(value, oldState));
                }
            }
        }

        /// <summary>
        /// Leaves Id at 0; use the other constructor when the peripheral must be told apart in
        /// PeriphList.
        /// </summary>
        public Periph()
        {
        }
		public Periph(int v_id)
		{
			_id = v_id;
		}
		/// <summary>
		/// The id is padded to at least two digits: Id 7 gives "07", Id 123 stays "123" because
		/// PadLeft never truncates.
		/// </summary>
		public string getDuplexIniSection()
		{
			return(Id.ToString().PadLeft(2, '0'));
		}
		/// <summary>
		/// The base does nothing; derived peripherals read their own settings from the section
		/// given by getDuplexIniSection.
		/// </summary>
		public virtual void loadConfigFromDuplexIni(IniFile fini)
		{
		}
		public virtual void saveConfigToDuplexIni(IniFile fini)
		{
		}
		/// <summary>
		/// The base always reports success; derived peripherals override this with a real check.
		/// </summary>
		public virtual bool test()
		{
			return(true);
		}
        /// <summary>
        /// Example: Id 3 with name "Entree" gives "3 - Entree"; ToStringDetails also appends the
        /// type.
        /// </summary>
        public override string ToString()
        {
            return Id.ToString() + " - " + _name.ToString();
        }
        public virtual string ToStringDetails()
        {
            return Id.ToString() + " - " + _name.ToString() + " - " + typePeriph.ToString();
        }
    }


    public class ReaderBase : Periph
    {
		/// <summary>
		/// Shared fallbacks that the static display helpers return when they receive a null reader.
		/// </summary>
		public static bool displayPhotoGeneral = false; 
		public static bool displaySoldeGeneral = true;
		public static bool displaySoldeStudentGeneral = true;
		public static bool displaySoldePostpaiementGeneral = false;
        public static bool displaySoldeNRepasSeulGeneral = false;
        public static int restaurationComptesSeparesResa = 2;
        
        
        
        bool _display_photo;
		/// <summary>
		/// Instance defaults match the general defaults: balance and student balance are shown, the
		/// rest is off.
		/// </summary>
		bool _display_solde = true;
        bool _display_solde_student = true;
        bool _display_solde_postpaiment;
		bool _display_Solde_NRepasSeul;
		public bool display_photo { get { return(_display_photo); } set { _display_photo = value; } }
		public bool display_solde { get { return(_display_solde); } set { _display_solde = value; } }
		public bool display_solde_student { get { return (_display_solde_student); } set { _display_solde_student = value; } }
		public bool display_solde_postpaiment { get { return(_display_solde_postpaiment); } set { _display_solde_postpaiment = value; } }
		public bool display_Solde_NRepasSeul { get { return(_display_Solde_NRepasSeul); } set { _display_Solde_NRepasSeul = value; } }

        public int prestationResa = 0;
        public int repasResa = 0;
        public Service service_hors_resa;

        public bool noRecordPassage = false;
        public int AntiPassBack_sec = 0;
        public QUAMERA.QUAMERABool entree;
        public bool consultation = false;
        public bool boissonAdd = false;

        public ReaderBase(int v_id)
            : base(v_id)
        {
        }

		/// <summary>
		/// A non-null reader always uses its own flag, even when it differs from the general value.
		/// The four helpers below follow the same rule.
		/// </summary>
		public static bool displayPhoto(ReaderBase reader)
		{
			if(reader != null)
				return(reader.display_photo);
			else
				return(displayPhotoGeneral);
		}
		public static bool displaySolde(ReaderBase reader)
		{
			if(reader != null)
				return(reader.display_solde);
			else
				return(displaySoldeGeneral);
		}
		public static bool displaySoldeStudent(ReaderBase reader)
		{
			if (reader != null)
				return (reader.display_solde_student);
			else
				return (displaySoldeStudentGeneral);
		}
		public static bool displaySoldePostpaiement(ReaderBase reader)
		{
			if(reader != null)
				return(reader.display_solde_postpaiment);
			else
				return(displaySoldePostpaiementGeneral);
		}
		public static bool displaySoldeNRepasSeul(ReaderBase reader)
		{
			if(reader != null)
				return(reader.display_Solde_NRepasSeul);
			else
				return(displaySoldeNRepasSeulGeneral);
		}
	}
    
    public class StateChangeEventArgs : EventArgs
    {
        protected States _OldState;
        protected States _NewState;
        /// <summary>
        /// The new state comes first and the old state second, unlike the property order.
        /// </summary>
        public StateChangeEventArgs(States newState, States old)
        {
            _NewState = newState;
            _OldState = old;
        }
        public States OldState
        {
            get { return _OldState; }
        }
        public States NewState
        {
            get { return _NewState; }
        }

    }

	public class StringEventArgs : EventArgs
	{
		protected string _s;
		public StringEventArgs(string vs)
		{
			_s = vs;
		}
		public string s
		{
			get {return(_s);}
		}
	}
    public class NewBadgePeripEventArgs : EventArgs
    {
        protected string _badge;
        protected Periph _periph;
        /// <summary>
        /// The peripheral comes first and the badge string second.
        /// </summary>
        public NewBadgePeripEventArgs(Periph vperiph, string vbadge)
        {
            _periph = vperiph;
            _badge = vbadge;
        }
        public string badge
        {
            get { return _badge; }
        }
        public Periph periph
        {
            get { return _periph; }
        }
    }

    /// <summary>
    /// Adds no members and only forwards the badge and reader numbers to BadgeEventArgs.
    /// </summary>
    public class NewBadgeEventArgs : BadgeEventArgs
    {
        public NewBadgeEventArgs(string v_badge, int v_readerID)
            : base(v_badge, v_readerID)
        {
        }
        public NewBadgeEventArgs(string v_badge, int v_readerID, int v_readerHeadNum)
            : base(v_badge, v_readerID, v_readerHeadNum)
        {
        }
    }
    class PreEncaissementInfos
    {
    }
}
