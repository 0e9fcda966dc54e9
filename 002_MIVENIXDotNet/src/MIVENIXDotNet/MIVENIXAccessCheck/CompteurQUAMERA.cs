/*
 * Represents one counter as a Periph: it computes a count from the database and pushes it to a
 * display object. It implements the same display interface itself, so a manager can call start,
 * stop, test and displayCount on it. The config-based constructor picks the display: an on-screen
 * control for virtual or touch-panel counters, a serial display when a COM port is set, and
 * otherwise none. getCountPassage counts passages by reader and prestation for C_Restauration, and
 * counts reservations for any other service. A static last passage ID, shared by all instances,
 * lets callers detect that new passages were added.
 */
using QUAMERA;
using System.Windows.Forms;

namespace MIVENIX
{
    public class CompteurQUAMERA : Periph, CompteurQUAMERADisplayInterface
    {
        CompteurQUAMERADisplayInterface _displayCompteur;
        /// <summary>
        /// -1 means nothing has been displayed yet; CompteurManager returns this value as-is for
        /// touch-panel lookups.
        /// </summary>
        private int _currentCount = -1;
        private int _currentRepas;
        private bool _decompteResa = false;
        private int[] _readerList;
        private int _prestation;
        private int _idTouchPanel = -1;
        private bool _withPassageRegul = true;
        
        /// <summary>
        /// With this constructor _readerList stays null, which getReaderIDList turns into an empty
        /// array; Id is 0.
        /// </summary>
        public CompteurQUAMERA(CompteurQUAMERADisplayInterface v_displayCompteur) : base(0)
        {
            this.typePeriph = Periph.type.Compteur;
            _displayCompteur = v_displayCompteur;
        }

        public CompteurQUAMERA(CompteurQUAMERADisplayInterface v_displayCompteur, int[] v_readerList) : base(0)
        {
            this.typePeriph = Periph.type.Compteur;
            _displayCompteur = v_displayCompteur;
            _readerList = v_readerList;
        }

        public CompteurQUAMERA(CompteurConfig config) : base(config.id)
        {
            this.typePeriph = Periph.type.Compteur;
            // Name example: with no designation, com 3 and id 7 the name is "Compteur 7 com3";
            // with com 0 it is "Compteur 7".
            if (config.designation != "")
                name = config.designation;
            else if (config.com != 0)
                name ="Compteur "+Id.ToString() +" com"+  config.com.ToString();
            else
                name = "Compteur " + Id.ToString();

            _idTouchPanel = config.idTouchPanel;
            // Virtual or touch-panel counters take priority over a COM port. With neither,
            // _displayCompteur stays null, so start reports Non_Reponse and displayCount only
            // records the value.
            if (config.virtuel || config.idTouchPanel != 0)
            {
                _displayCompteur = new CompteurQUAMERADisplayOnControl(name, null);    
                
            }
            else if (config.com != 0)
            {
                _displayCompteur = new CompteurQUAMERASerial(config.com);
            }

            _readerList = config.getLecteurs();
            // The int from CompteurConfig is cast directly, so 1 and 4 become the Service members
            // with those numeric values.
            _service = (Service)config.service;
            _prestation = config.prestation;
            
            _decompteResa = config.decompte;
        }

        static long _lastPassageID = 0;
        static object lock_lastPassageID = new object();
        /// <summary>
        /// Returns true only when the database reports an ID higher than the last one seen, and
        /// then remembers that ID. An equal or lower ID returns false.
        /// </summary>
        public static bool newPassageAdded(DataConnectionMIVENIX vdataconnection)
        {
            long lstPassageID = DataMIVENIXLoader.lastPassageAdded(vdataconnection);
            if (lstPassageID > _lastPassageID)
            {
                lock (lock_lastPassageID)
                {
                    _lastPassageID = lstPassageID;
                }
                return true;
            }
            return false;
        }



        public bool displayCount(int value)
        {
            return displayCount(value, false);
        }

        public bool displayCount(int value, bool forceDisplay)
        {
            bool rtn = true;
            if (_displayCompteur != null)
            {
                // An unchanged value is not redrawn unless forced, and only a real draw updates
                // state. _currentCount is stored even when the draw fails, so the manager's next
                // unforced check sees no change and does not redraw that value.
                if (forceDisplay || _currentCount != value)
                {
                    rtn = _displayCompteur.displayCount(value);
                    if (!rtn)
                        state = States.Non_Reponse;
                    else
                        state = States.Reponse_OK;
                }
            }
            _currentCount = value;

            return rtn;
        }

        public int currentCount
        {
            get
            {
                return _currentCount;
            }
        }

        public int getCountPassage(DataConnectionMIVENIX vdataconnection)
        {
            // Restauration counters count passages on this counter's readers, narrowed to the
            // prestation when it is non-zero; a missing reader list is passed as an empty array.
            // Every other service counts reservations using the decompte flag and the prestation.
            if (service == Service.C_Restauration)
            {
                
                if (prestation != 0)
                    return DataMIVENIXLoader.getCountPassageOfPrestation(vdataconnection, _service, _withPassageRegul, getReaderIDList(), prestation);
                else
                    return DataMIVENIXLoader.getCountPassage(vdataconnection, _service, _withPassageRegul, getReaderIDList());
   
            }
            else
            {
                return CompteurResaDejeuner.getCountResasOfDejeuner(vdataconnection, _decompteResa, this.prestation);

            }
        }


        /// <summary>
        /// Returns false and sets Non_Reponse both when there is no display and when the display's
        /// start fails.
        /// </summary>
        public bool start()
        {
            if (_displayCompteur != null && _displayCompteur.start())
            {
                state = States.Reponse_OK;
                return true;
            }
            else
            {
                state = States.Non_Reponse;
                return false;
            }
        }

        public void stop()
        {
            if (_displayCompteur != null)
                _displayCompteur.stop();
        }

        public override bool test()
        {

            // A counter with no display fails the test, so CompteurManager.test lists it as Echec.
            return _displayCompteur != null && _displayCompteur.test();

        }

        public override string ToString()
        {
            string str = "";
            // Example: id 7, name "Hall", prestation 2 and readers [3,5] give "7 - Hall -  -
            // Service … - Prestation : 2 - Lecteurs : 3 , 5 , " followed by the display part. Each
            // optional part is left out when it is 0, empty or null.
            if (_id != 0)
                str = _id.ToString() + " - ";
            if (_name != "")
                str = str + _name.ToString() + " - ";

            str = str + " - Service " + MIVENIXCommon.serviceToString(this.service);

            if (_prestation != 0)
                str = str + " - Prestation : " + _prestation.ToString();

            if (_decompteResa)
                str += " - Decompte des réservations ";

            if (_readerList != null && _readerList.Length != 0)
            {
                str += " - Lecteurs : ";
                foreach (int id in _readerList)
                {
                    str = str + id.ToString() + " , ";
                }
            }
        
            if (_displayCompteur != null)
            {
                str = str + " - Affichage sur : " + this._displayCompteur.ToString();
                
            }

            return str;

        }

        public int idTouchpanel
        {
            get
            {
                return _idTouchPanel;
            }
        }

        public int prestation
        {
            get
            {
                return _prestation;
            }
        }

        int[] getReaderIDList()
        {
            // Callers get an empty array instead of null when no reader list was given.
            if (_readerList == null)
                return new int[0];
            else
                return _readerList;
        }
    }
}
