/*
 * Runs an access-control touch panel. Badges come from the readers, from the serial command device
 * and from DoOnNewBadge, and all of them enter onNewBadge. That method drops repeated and special
 * badges, then queues a request on the thread pool. The worker (checkAcces, or the reservation,
 * consultation or enrollment worker) builds a result. For access checks, treatCheckAccesResult
 * then opens relays, plays a sound, prints tickets and updates counters and displays. The shared
 * programState, guarded by a static lock, decides which work may start, and clientAcces hands out
 * either the server client or, in secours mode, a local client. start must run first: it connects,
 * builds every device from the shared config and arms one-shot timers for server actions, passage
 * counts and service changes, while the nested ConnectToServer retries the link on its own timer.
 */
using System;
using System.Collections;
using System.Threading;
using System.Media;
using System.Windows.Forms;
using QUAMERA;
using MIVENIX;
using CodePPC;
using System.IO;
using System.IO.Ports;
using Timer = System.Threading.Timer;


namespace TouchPanel
{
	/// <summary>
	/// Summary description for TouchPanelClientObject.
	/// </summary>
	public class TouchPanelClientObject : IDisposable
	{
		#region "fields"
		/// <summary>
		/// Main server client. connectToServer creates it on demand and leaves it null when setting
		/// it up fails, so every caller checks for null before using it.
		/// </summary>
		ClientAcces _clientAcces;
		CommandRelayInterface _commandRelay1;
        CommandRelayInterface _commandRelay2;
        CommandRelayInterface _commandRelay3;
        CommandRelayInterface _commandRelay4;
        /// <summary>
        /// Cache filled by getRelays on its first call, with slots 0 to 3 holding relays 1 to 4.
        /// Later changes to the four relay fields are not copied into it.
        /// </summary>
        private CommandRelayInterface[] _relays;
		/// <summary>
		/// Readers returned by config.getbadgeReaders(). initFromConfig wires each reader's OnBadge
		/// to onNewBadge, and start opens them afterwards.
		/// </summary>
		ArrayList _badgeReaders;
		CompteurQUAMERADisplayInterface _compteur;
		ConnectToServer _connectToServer;
		SerialCommand _serialCommand;
		public Enrollement enrollement;
		/// <summary>
		/// Backing field of programState. It is read and written only under _lockState.
		/// </summary>
		State _programState = State.starting;
        /// <summary>
        /// Time of the last refused result. treatCheckAccesResult and displayIndivInfos push it ten
        /// minutes into the past. checkIfOpenManualForm compares it with forcerRefusDelay_ms to
        /// decide whether a recent refusal exists.
        /// </summary>
        protected DateTime lastRefus;
        /// <summary>
        /// Start and end times of the current access check. They are used only for the elapsed-time
        /// debug line written by treatCheckAccesResult.
        /// </summary>
        DateTime _checkAccesStart = QUAMERADateTime.dateZero();
        DateTime _checkAccesEnd = QUAMERADateTime.dateZero();
		/// <summary>
		/// Badge and time of the previous read. isSameBadgeAndTime uses them to drop the same badge
		/// read again within 2000 ms.
		/// </summary>
		string lastBadge = "";
		DateTime lastbadgeTime = DateTime.Now;
		/// <summary>
		/// True when the previous badge handled by onNewBadge was the configured forcer-refus
		/// badge. Individual and manual passages clear it, and checkIfOpenManualForm reads it.
		/// </summary>
		bool lastBadgeIsForcerRefus;
        /// <summary>
        /// Set when the printer reports paper KO together with the block action. While it is set,
        /// onNewBadge drops badges without showing anything. Only paperStatutChange clears it, when
        /// it receives a status that is not a blocking KO.
        /// </summary>
        public bool blocked_printpaperKO;

        /// <summary>
        /// _serverConnectedChecked stays false until the first setServerConnected call. That makes
        /// the first call raise the event and write the log line even when the value equals the
        /// default false.
        /// </summary>
        bool _serverConnected;
        bool _serverConnectedChecked;
        /// <summary>
        /// Prestation picked in PrestationChooseForm. callCheckAccesAsynchrone copies it into the
        /// next request and then resets it to 0, so each choice applies to one request only.
        /// </summary>
        int _prestationChoosed;
        PrinterCustomTGCodeBarreSerial _printer;
		Timer _timerCkeckActionToDo;
		/// <summary>
		/// Period of the one-shot action-to-do timer. A value of 0 keeps startTimerCheckActionToDo
		/// from arming it at all.
		/// </summary>
		int _timerCheckActionInterval_ms;

        /// <summary>
        /// Server time of the last list load that came from the server. It stays DateTime(0) until
        /// such a load succeeds.
        /// </summary>
        DateTime _lastLoadFromServeur = new DateTime(0);
        private bool _loadListIndividuFromServeur = true;

		LoadListIndividusSynch loaderListIndividusSynch;
		LoadListIndividuAsynch loaderListIndividuAsynch;
		ListIndividuInfo _listIndividus;
		/// <summary>
		/// Both locks are static, so every instance of this class shares them.
		/// </summary>
		static object _lockState = new object();
		static object _lockListIndividu = new object();
        public event EventHandler  loadListIndividuEnded;
        public event EventHandler loadFichierBadgesEnded;
        /// <summary>
        /// loadAllPhotosToFile recreates stopLoadPhoto at each run; another thread calls Set on it
        /// to end the loop before the next individual. loadPhotoEnded is set at the end of a run,
        /// but only if some caller has assigned it.
        /// </summary>
        public AutoResetEvent stopLoadPhoto;
        public AutoResetEvent loadPhotoEnded;
		/// <summary>
		/// deletePhotosAuto_isTime sets this the first time it is asked on a Monday. Nothing in
		/// this class clears it.
		/// </summary>
		bool _deletePhotoDone;

        SoundTC _soundTC;
		QUAMERA.paperStatutEventHandler _paperStatutChange;
		bool _configFromServerChecked;
        Timer _timerDisplayServiceInfos;
        Service lastService;
		/// <summary>
		/// Separate client used only by the periodic passage-count poll, so that poll never shares
		/// the main client. After an error it is disposed, set to null and rebuilt on the next run.
		/// </summary>
		ClientAcces _clientCompteurAsynch;
		Timer _timerCkeckCountPassage;
		
        /// <summary>
        /// Secours client and the Secours data it wraps, both created by createClientSecours.
        /// _secours is also given the individual list each time that list is reloaded.
        /// </summary>
        ClientAcces _clientSecours;
        Secours _secours;

        IOInput _IOInput1;
        IOInput _IOInput2;
        IOInput _IOInputRelay1;
        IOInput _IOInputRelay2;

		/// <summary>
		/// Customer display opened by afficheurAdd when afficheurCom is set. It stays null
		/// otherwise, and every use checks for null.
		/// </summary>
		AfficheurPos _afficheur;
        byte INPUT_ON = 1;
		#endregion

		#region"event"
		public event CheckAccesResultEventHandler EventOnCheckAccesResult;
		public event EventHandler   EventOnProgramState;
		public event EventMessage EventDisplayMessage;
		public event EventMessage EventDisplayError;
		public event EventHandler EventOnCheckingAccess;
		public event EventHandler eventOpenManualForm;
		public event EventHandler eventOpenConfigForm;
        public event EventHandler eventCloseAppli;
        public event RestartEventHandler eventRestartAppli;
		public event EventBool  eventServerConnected;
		public event EventMessage EventDisplayCountPassages;
		public event EventHandler EventDisplayWaitbadge;
		public event EventHandler eventOpenRelay;

		#endregion

        #region "constructor"
        /// <summary>
        /// config here is the static shared config, so the server clock is set up only if that
        /// config is already loaded. Devices, readers and the connection wait for start.
        /// </summary>
        public TouchPanelClientObject()


        { 
			if ( config != null )
			{
				ServeurDateTime.initFromCurrentConfig();
			}

        }
        #endregion

        #region "command relay"

       
        /// <summary>
        /// Picks the client transport from config.serverAccesType. Any exception, including the one
        /// thrown for the inside type, is swallowed and reported through setServerConnected(false),
        /// and _clientAcces keeps its previous value.
        /// </summary>
        public void connectToServer()
        {
            try
            {
                if (config.serverAccesType == ServerAccesType.ip)
                {
                    _clientAcces = new ClientAcces(new MIVENIX.ClientSocket(config.serverIP));
                }
                else if (config.serverAccesType == MIVENIX.ServerAccesType.serial)
                {
                    _clientAcces = new ClientAcces(new MIVENIX.ClientSerial((int)config.comNumberServerAcces));
                    // Serial access clears the flag that allows loading the individual list from
                    // the server.
                    _loadListIndividuFromServeur = false;
                }
                else if (config.serverAccesType == MIVENIX.ServerAccesType.inside)
                {
                    throw (new Exception("Direct acces control is impossible on windows CE device !"));
                }

                // Reached when none of the branches above threw. No test exchange is made here, so
                // the link counts as connected until checkServeurConnected or a failed request
                // says otherwise.
                setServerConnected(true);

            }
            catch
            {
                setServerConnected(false);
            }
        }


        /// <summary>
        /// Builds an extra client with the same transport choice but leaves _clientAcces and the
        /// connection state alone. It returns null for any type other than ip or serial. The
        /// passage-count poll uses it.
        /// </summary>
        public ClientAcces connectNewClienttoServer()
        {
               if (config.serverAccesType == ServerAccesType.ip)
                {
                    return new ClientAcces(new MIVENIX.ClientSocket(config.serverIP));
                }
                 else if (config.serverAccesType == MIVENIX.ServerAccesType.serial)
                {
                    return new ClientAcces(new MIVENIX.ClientSerial((int)config.comNumberServerAcces));
                }

				return null;
        }


       

		/// <summary>
		/// The four numbered checks read the relay fields directly. commandRelayNIsActive goes
		/// through the getRelays cache instead.
		/// </summary>
		public bool    commandRelay1IsActive()
		{
			return (_commandRelay1 != null);
		}

        public bool commandRelay2IsActive()
        {
            return (_commandRelay2 != null);
        }

        public bool commandRelay3IsActive()
        {
            return (_commandRelay3 != null);
        }
        public bool commandRelay4IsActive()
        {
            return (_commandRelay4 != null);
        }

        /// <summary>
        /// Valid relay numbers are 1 to 4. Any other value gives null from getRelay, so this
        /// returns false.
        /// </summary>
        public bool commandRelayNIsActive(byte numrelay)
        {
           return (getRelay(numrelay)!=null);
        }

        /// <summary>
        /// Fills the cache only once. Slots whose relay is missing stay null, which is why
        /// activeRelays and the force methods skip null entries.
        /// </summary>
        QUAMERA.CommandRelayInterface[] getRelays()
        {
            if (_relays==null)                
            {
                _relays = new CommandRelayInterface[4];
                if (_commandRelay1!=null)
                {
                    _relays[0] = _commandRelay1;
                }
                if (_commandRelay2 != null)
                {
                    _relays[1] = _commandRelay2;
                }
                if (_commandRelay3 != null)
                {
                    _relays[2] = _commandRelay3;
                }
                if (_commandRelay4 != null)
                {
                    _relays[3] = _commandRelay4;
                }
            }
            return _relays;
        }
        /// <summary>
        /// Maps relay number 1 to 4 onto slots 0 to 3, and returns null for any other number.
        /// Example: numRelay 3 reads slot 2, which holds _commandRelay3 or null. Passing a byte
        /// selects this overload; the private getRelay(int) further down looks a relay up by reader
        /// id instead.
        /// </summary>
        QUAMERA.CommandRelayInterface getRelay(byte numRelay)
        {
            if (numRelay > 4 || numRelay < 1)
            {
                return null;
            }
            return getRelays()[numRelay - 1];
        }
        #endregion
        /// <summary>
        /// Returns the static config shared by the whole program. Code in this class reads settings
        /// through this property or through MIVENIX.TouchPanelCongig.config directly, which is the
        /// same object.
        /// </summary>
        public TouchPanelCongig config
		{
			get{return MIVENIX.TouchPanelCongig.config;}
		}

		/// <summary>
		/// Reader id from the config, or 0 when no config is loaded. Elsewhere a reader id of 0
		/// means no specific reader.
		/// </summary>
		private int _readerID
		{
			get
			{
				if ( config != null )
				{
					return config.readerID;
				}
				return 0;
			}
		}

		/// <summary>
		/// Client that every server call should use. In secours mode it is the local secours
		/// client, built on first use. Otherwise it is the main client, and the getter first tries
		/// to connect when that client is null. The getter can still return null when
		/// connectToServer fails, so callers check the result.
		/// </summary>
		protected ClientAcces clientAcces
		{
			get
			{
				if ( isSecoursMode )
				{
					if ( _clientSecours == null )
					{
						createClientSecours();
					}
					return  _clientSecours;
				}
				if ( _clientAcces == null )
				{
				     connectToServer();
			     }
			
			    return _clientAcces;
			}
		}

		/// <summary>
		/// Works out the current service from the server clock, not the local clock.
		/// </summary>
		public MIVENIX.Service serviceCurrent()
		{
			return config.serviceCurrent(ServeurDateTime.getDateTime());
		}

        /// <summary>
        /// Moves the last refusal ten minutes into the past, so any forcerRefusDelay_ms shorter
        /// than ten minutes counts as already elapsed. Example: with a delay of 19000 ms, lastRefus
        /// plus 19 s is still nine and a half minutes before now, so a forcer-refus badge opens the
        /// manual form.
        /// </summary>
        protected void resetlastRefus()
        {
            lastRefus = DateTime.Now.AddMinutes(-10);
        }

		/// <summary>
		/// Sets the state and then raises EventOnProgramState. Several methods assign programState
		/// directly instead, and those changes raise no event.
		/// </summary>
		public void setState(State v_programState)
		{
			programState = v_programState;
			if ( EventOnProgramState != null )
			{
				EventOnProgramState(this,null);
			}
		}

		/// <summary>
		/// gets or sets program state
		/// <remarks>
		/// sets state in protected manner because it is used by differents threads
		/// </remarks>
		/// </summary>
		public State programState
		{
			// The get and the set each take the lock on their own. A caller that reads the state
			// and then writes it does not do both as one atomic step.
			get
			{
				lock ( _lockState )
				{
					return _programState;
				}
			}
			set
			{
				lock ( _lockState )
				{
					_programState = value;
				}
			}
		}

		/// <summary>
		/// Only these two states count as idle. The connection check, the action-to-do timer and
		/// the service-info timer skip their work when this returns false, so they never start
		/// during an access check or a load.
		/// </summary>
		public bool action_allowed()
		{
			return ( programState == State.waitingBadge || programState == State.DisplayInfos );
		}
		
		/// <summary>
		/// differ is true on the very first call and whenever the value changes. Example: a first
		/// call with false gives differ true, a second false gives false, and a following true
		/// gives true. Only when differ is true are the reconnect timer, the event and the log line
		/// updated.
		/// </summary>
		protected void setServerConnected(bool val)
		{
			bool differ = !this._serverConnectedChecked ||  !( _serverConnected == val )  ;
			_serverConnectedChecked = true;
			_serverConnected = val;
			// On the first success that ConnectToServer sees, the config is also fetched from the
			// server, unless that was already done.
			if (val && _connectToServer != null && ! _connectToServer.onceConnected )
			{
				_connectToServer.onceConnected = true;
				if ( ! _configFromServerChecked )
				{
					checkConfigFromServeur();
				}
			}
			if ( differ && _connectToServer != null )
			{
				_connectToServer.setTimerActive_ifConnected_or_SecoursModeChange();
			}
			if ( differ && eventServerConnected != null )
			{
				this.eventServerConnected(val);
			}
			if ( differ ) QUAMERAConsoleCE.addLine("Serveur " + QUAMERAFunctions.IfThen(val,"connecté","non connecté"),QUAMERAConsoleCE.LogLevel.info);
		}

        public bool serverConnected
		{
			get{return _serverConnected;}
		}

		
        /// <summary>
        /// Returns at once unless the panel is idle. While testing, the state is checkConnexion;
        /// afterwards the saved state is put back without raising EventOnProgramState. Any failure,
        /// including a client that is still null after connectToServer, is reported as not
        /// connected.
        /// </summary>
        public void checkServeurConnected()
		{
			if ( ! action_allowed()) return;
			State curState = programState;
			programState = State.checkConnexion;
			try
			{
				if ( _clientAcces == null )
				{
					connectToServer();
				}
				setServerConnected(_clientAcces.testConnexion());
			}
			catch
			{
				setServerConnected(false);
			}

			programState = curState;

		}
		
		#region "checkAcces"
			/// <summary>
			/// Entry point for every badge: readers, the serial command device and DoOnNewBadge all
			/// call it. It drops badges while blocked and repeated badges. Config, manual,
			/// test-opening and forcer-refus badges are handled locally. Other badges go to the
			/// reservation, consultation, enrollment or access-check worker. Any error becomes a
			/// CheckAccesInfos passed to treatCheckAccesResult, so the user still sees a result.
			/// </summary>
			protected virtual void  onNewBadge(object sender, BadgeEventArgs e)
		{
            try
            {


                
                if (e == null) return;
                if (programState == State.blocked) return; //App blocked, do nothing event if new bage

                // This runs before any state check, so a badge that is ignored later still updates
                // lastBadge and its time.
                if (isSameBadgeAndTime(e.badge))
                {
                    return;
                }
                CheckAccesInfos ca = null;

                int readerID = 0;
                string ident = "";

                try
                {
                    // A reader id of 0 in the event stands for the default reader, which comes
                    // from the config.
                    if (e == null || e.readerID == 0)
                    {
                        readerID = _readerID;
                    }
                    else
                    {
                        readerID = e.readerID;
                    }
                    ident = QUAMERAString.DelNoAlphaNum(e.badge);

					QUAMERAConsoleCE.addLine("Badge lu " + ident,QUAMERAConsoleCE.LogLevel.debug);

					// When this check is enabled, it can also rewrite ident through its out
					// parameter before the badge is used.
					if ( MIVENIX.TouchPanelCongig.config.useCheckBadgeValidOnTouchPanel && BadgeReader.isInvalidToken(ident,out ident) )
					{
						throw (new AccesException(codeAcces.Badge_Invalide));
					}
					 
					// A config badge is consumed here even when no handler is attached to
					// eventOpenConfigForm.
					if (checkIfOpenConfigForm(ident))
					{
						return;
					}
					switch (programState)
					{
						case State.waitingBadge:
						case State.DisplayInfos:
						case State.checkActionTodo:
						case State.checkConnexion:
						case State.inPhotocopie:
                            // In checkActionTodo the badge waits through waitWaitingbadge for the
                            // server action to finish. In the other listed states it is processed
                            // at once.
                            if (programState != TouchPanelClientObject.State.checkActionTodo || waitWaitingbadge())
                            {
                                // An error code set by the reader itself is thrown as an
                                // AccesException and shown as a refusal by the handler below.
                                if (e.codeErreur != 0 && e.codeErreur != MIVENIX.codeAcces.NotDefined)
                                {
                                    throw (new AccesException(e.codeErreur));
                                }

                                // Hook that lets a subclass close a session in progress before the
                                // new badge is handled. It does nothing here.
                                endCurrentSession(ident);

                                if (checkIfOpenManualForm(ref ident))
                                {
                                    return;
                                }

                                // The badge function is read only after the manual-form check, so
                                // the manual form takes priority over test-opening and
                                // forcer-refus handling.
                                BadgeFonction bf = GetBadgeFonction(ident);
                                bool isForcerRefusOK = (bf == BadgeFonction.FB_ForcerRefus);
                                if (bf == BadgeFonction.FB_EssaiOuverture)
                                {
                                    ca = getEssaiOuvertureInfos();

                                }
                                else if (lastBadgeIsForcerRefus && (isForcerRefusOK))
                                {
                                    // When a manual-form handler is attached, a forcer-refus badge
                                    // that follows another one has already opened the form in
                                    // checkIfOpenManualForm. This local refusal therefore runs
                                    // only when no handler is attached.
                                    ca = getRefuserBadgeForcerRefusInfos(ident);
                                }
                                else
                                {
                                    // Records whether this badge was the forcer-refus badge, for
                                    // the next call of checkIfOpenManualForm.
                                    lastBadgeIsForcerRefus = isForcerRefusOK;

                                    if (MIVENIX.TouchPanelCongig.config.prestationChoisir)
                                    {
                                        _prestationChoosed = PrestationChooseForm.getPrestation();
                                        // A value of 0 means the choice was cancelled. It is
                                        // reported as an Annulation refusal through the
                                        // AccesException handler.
                                        if (_prestationChoosed == 0)
                                        {
                                            throw (new AccesException(codeAcces.Annulation));
                                        }
                                    }

                                     // The paper check runs only when a printer exists, passage
                                     // tickets are enabled and blocking on paper KO is configured.
                                     if (PrinterTouchPanel.instance.hasPrinter && MIVENIX.TouchPanelCongig.config.printTicketPassage && QUAMERAPaperStatut.blockIfPaperKOCommon != 0)
                                    {
                                        // Once blocked, badges are dropped here until an
                                        // asynchronous status change reports a non-blocking state.
                                        if (blocked_printpaperKO)
                                        {
                                            return;
                                        }
                                        QUAMERAPaperStatut currState = PrinterTouchPanel.instance.checkPaperStatutSync();
                                          if (currState.OK == QUAMERABool.boolfalse  && currState.blockIfPaperKO == QUAMERAPaperStatut.PaperKOAction.block)
                                          {
                                             MessageForm.ShowFlash("Erreur imprimante : " + currState.ToString());
                                             blocked_printpaperKO = true;
                                             // Going through paperStatutChange also notifies the
                                             // subscribers of paperStatutChangeEvent.
                                             this.paperStatutChange(this, new QUAMERAPaperStatutEventArgs(currState));
                                             return;
                                          }
                                    }

                                    // In a reservation service the badge opens the reservation
                                    // flow instead of an access check, unless reservations are for
                                    // the next meal.
                                    if (serviceCurrent() == MIVENIX.Service.C_Reservation && ! MIVENIX.TouchPanelCongig.config.resaForNextRepas )
                                    {
                                        callGetResaInfosAsynchrone(ident, readerID, false, e.isBadgeNumClient,"");
                                    }
                                    else
                                    {
                                        SendCheckAccesInfo caInfos = new SendCheckAccesInfo(ident, readerID, false, e.isBadgeNumClient);
                                        // Carries the serial command number, so
                                        // treatCheckAccesResult can send this request's result
                                        // back to the command device.
                                        caInfos.serialCommandNum = e.serialCommandNum;
                                        if (MIVENIX.TouchPanelCongig.config.borneConsultation)
                                        {
                                            callDisplayIndivInfosAsynchrone(caInfos);
                                        }
                                        else if (MIVENIX.TouchPanelCongig.config.borneEnrollement)
                                        {
                                            treatEnrollementNewbadge(caInfos);
                                        }
                                        else
                                        {
                                            callCheckAccesAsynchrone(caInfos);
                                        }
                                    }
                                }
                                // Only the two results built locally above (test opening and
                                // forcer-refus refusal) reach this point. The queued workers treat
                                // their own results.
                                if (ca != null)
                                {
                                    treatCheckAccesResult(ca);
                                }
                            }
							break;
						// Badges that arrive during a check, a load or any other busy state are
						// logged and thrown away, not queued.
						default:
							logInfo("Badge " + ident + " (" + programState.ToString() + ") non pris en compte, traitement en cours " );
							break;
					}

				}
                catch(AccesException ex) 
				{
					// Reader errors, invalid tokens and cancelled prestation choices end here and
					// are shown as a refusal with their code.
					logDebug("Erreur de controle d'acces : " + ex.Code.ToString());
					ca = new CheckAccesInfos(new SendCheckAccesInfo(ident,readerID));
					ca.codeRetour = ex.Code;
					treatCheckAccesResult(ca);
				}
				catch (Exception ex)
				{
					logDebug("Erreur : " + ex.Message);
					ca = new CheckAccesInfos(new SendCheckAccesInfo(ident,readerID));
					ca.codeRetour =  codeAcces.Erreur_inconnue;
					ca.message = ex.Message;
					treatCheckAccesResult(ca);
				}
			}
			catch
			{
				// Reached only if building or treating the error result itself failed. The busy
				// states are reset so the panel accepts badges again.
				displayMessage("Erreur dans la fonction 'newbadge'");
				switch ( programState )
				{
					case State.checkingAccess:
					case State.checkActionTodo:
						setState(State.waitingBadge);
						break;
				}
			}
		}

		/// <summary>
		/// Enrollment takes two steps. In the nothing or acceuil state, the badge identifies the
		/// individual. In waitBadgeToSave, it is the badge to attach to that individual. Badges in
		/// any other enrollment state are ignored.
		/// </summary>
		private void treatEnrollementNewbadge(SendCheckAccesInfo caInfos)
		{
			if ( enrollement == null )
			{
				enrollement = new Enrollement();
			}
			if ( enrollement.state == Enrollement.State.nothing || enrollement.state == Enrollement.State.acceuil )
			{
				caInfos.isKorrigoEnrol = true;
				callEnrollementNewbadge(caInfos);
			}
			else if ( enrollement.state == Enrollement.State.waitBadgeToSave )
			{
				enrollement.badgeToSave = caInfos.badge;
				callEnrollementSaveBadge(enrollement);
			}
		}

		 
		/// <summary>
		/// Lets the UI process pending messages, then queues the save on the thread pool. The
		/// program state is not changed here.
		/// </summary>
		private void callEnrollementSaveBadge(Enrollement v_enrollement)
		{
			Application.DoEvents();
			WaitCallback wCallback = new WaitCallback(enrollementSaveBadge);
			ThreadPool.QueueUserWorkItem(wCallback,v_enrollement);
		}
		/// <summary>
		/// An empty error string from enrollerBadge means the save succeeded. Any other text is
		/// shown as the error for that individual.
		/// </summary>
		private void enrollementSaveBadge(object input)
		{
			try
			{
				// The clientAcces getter already tries to connect when the client is null. This
				// second attempt and check turn a client that is still missing into a
				// communication error.
				if ( clientAcces == null )
				{
					connectToServer();
					if ( clientAcces == null )
					{
						throw ( new QUAMERACommunicationException("Le serveur ne répond pas") );
					}
				}
				Enrollement enrollInput = (Enrollement) input;
				string msgErreur = clientAcces.enrollerBadge(enrollInput.individu.ID, enrollInput.badgeToSave) ;
				enrollInput.msgErreur = msgErreur;
				if ( msgErreur == string.Empty )
				{
					KorrigoEnregistrementMain.mainForm.DisplayBadgeEnroller(enrollInput);
				}
				else
				{
					KorrigoEnregistrementMain.mainForm.displayMessageErreur(msgErreur, enrollInput.individu);
				}
			}
			catch (QUAMERACommunicationException ex)
			{
				setServerConnected(false);
				logError(ex.Message);
				displayError("Serveur non connecté");
			}
			catch (Exception ex)
			{
				logError("Erreur  : " + ex.Message) ;
				displayError("Erreur  : " + ex.Message) ;
			}
		}

		/// <summary>
		/// Marks the panel busy and notifies the UI before queuing the work, so onNewBadge discards
		/// badges read in the meantime.
		/// </summary>
		protected void callEnrollementNewbadge(SendCheckAccesInfo caInfos)
		{
			setState(State.checkingAccess);
			doEventCheckingAcces();
			Application.DoEvents();
			WaitCallback wCallback = new WaitCallback(getIndivInfosEnrollement);
			ThreadPool.QueueUserWorkItem(wCallback, caInfos);
		}
		/// <summary>
		/// Worker for the first enrollment step. Errors from getIndivInfos are kept in errMsg
		/// rather than thrown, so an individual returned together with an error is still stored.
		/// Only the case with no individual and no error puts the state back to waitingBadge; in
		/// the other cases it stays as callEnrollementNewbadge set it.
		/// </summary>
		private void getIndivInfosEnrollement(object input)
		{
			IndivInfoBase indiv = null;
			string errMsg = "";
			try
			{
				if ( clientAcces == null )
				{
					connectToServer();
					if ( clientAcces == null )
					{
						throw ( new QUAMERACommunicationException("Le serveur ne répond pas") );
					}
				}

				SendCheckAccesInfo caInfos = (SendCheckAccesInfo) input;
				try
				{
					indiv = clientAcces.getIndivInfos(caInfos);
				}
				catch (Exception ex)
				{
					errMsg = ex.Message;
				}

			}
			catch (QUAMERACommunicationException ex)
			{
				setServerConnected(false);
				logError(ex.Message);
				displayError("Serveur non connecté");
				errMsg = "Serveur non connecté";
			}
			catch (Exception ex)
			{
				logError("Erreur  : " + ex.Message) ;
				displayError("Erreur  : " + ex.Message) ;
				errMsg = ex.Message;
			}

			try
			{
				if ( indiv != null )
				{
					// The result is stored on the shared enrollement object, and the save step
					// reads it from there later.
					enrollement.individu = indiv;
					if ( errMsg == "")
					{
						KorrigoEnregistrementMain.mainForm.displayIndividu(indiv);
					}
					else
					{
						KorrigoEnregistrementMain.mainForm.displayMessageErreur(errMsg, indiv);
					}
				}
				else if ( errMsg != "" )
				{
					KorrigoEnregistrementMain.mainForm.displayMessageErreur(errMsg, null);
				}
				else
				{
					setState(State.waitingBadge);
				}
			}
			catch (Exception ex)
			{
				displayMessage("Erreur  : " + ex.Message) ;
				setState(State.waitingBadge);
			}
		}
		#endregion

        /// <summary>
        /// Overridable hook called with the new badge before it is processed.
        /// </summary>
        protected virtual void endCurrentSession(string newBadge)
        { }
		/// <summary>
		/// Polls the state every 100 ms, at most ten times. It returns false once the counter has
		/// reached 9 or more, so the badge is accepted only if waitingBadge is seen within the
		/// first eight polls, about 800 ms.
		/// </summary>
		private bool waitWaitingbadge()
		{
			int attempt = 0;
            while ((programState != State.waitingBadge) && attempt <= 9)
			{
				attempt++;
				Thread.Sleep(100);
			}
			if ( attempt >= 9 )
			{
				logInfo( "Badge non pris en compte, traitement en cours " );
				return false;
			}
			return true;
		}

        /// <summary>
        /// Builds the request from an ident. In secours mode it also stamps the server time on the
        /// request. doManualAccess uses this overload.
        /// </summary>
        protected virtual void callCheckAccesAsynchrone(string ident, int v_readerID, bool isManual, bool isBadgeNumClient)
        {
            SendCheckAccesInfo caInfos = new SendCheckAccesInfo(ident, v_readerID, isManual, isBadgeNumClient);

            if (isSecoursMode)
            {
                caInfos.dateTime = MIVENIX.ServeurDateTime.getDateTime();
            }

            WaitCallback wCallback = new WaitCallback(checkAcces);
            callCheckAccesAsynchrone(caInfos, wCallback);
        }

        /// <summary>
        /// Queues the standard checkAcces worker. Unlike the ident overload, it adds no secours
        /// time stamp.
        /// </summary>
        protected virtual void callCheckAccesAsynchrone(SendCheckAccesInfo CAInfo)
        {
            WaitCallback wCallback = new WaitCallback(checkAcces);
            callCheckAccesAsynchrone(CAInfo, wCallback);
        }

        /// <summary>
        /// Common launcher for every queued request. It sets checkingAccess, records the start
        /// time, applies a pending prestation once, notifies the UI, lets pending UI messages run,
        /// and then queues callback with CAInfo. The callback must put the state back afterwards,
        /// as checkAcces does.
        /// </summary>
        protected virtual void callCheckAccesAsynchrone(SendCheckAccesInfo CAInfo, WaitCallback callback)
		{
			setState(State.checkingAccess);
			_checkAccesStart = DateTime.Now;
			if ( _prestationChoosed != 0 )
			{
				CAInfo.prestation = _prestationChoosed;
				_prestationChoosed = 0;
			}
			if ( EventOnCheckingAccess != null )
			{
				EventOnCheckingAccess(this,null);
			}
			Application.DoEvents();
            ThreadPool.QueueUserWorkItem(callback, CAInfo);
        }

        public int prestationChoosed
        {
            get { return _prestationChoosed; }
            set { _prestationChoosed = value; }
        }

		
		/// <summary>
		/// Returns true when the same badge is read again within 2000 ms. The time is updated on
		/// every call, so a badge re-read every 1500 ms stays ignored. Example: read at 0 ms,
		/// accepted; read at 1500 ms, ignored; read at 3000 ms, also ignored, because only 1500 ms
		/// have passed since the previous read.
		/// </summary>
		bool isSameBadgeAndTime(string v_badge)
		{
			bool ret = false;

			if ( lastBadge == v_badge && ! QUAMERADateTime.delayPassedMs(lastbadgeTime,2000) )
			{
				ret = true;
				QUAMERAConsoleCE.addLineIfDebug2("Même badge," +  v_badge + ", non pris en compte");;
			}

			lastbadgeTime = DateTime.Now;
			lastBadge = v_badge ;
			return ret;
		}

		/// <summary>
		/// Event-handler form, so UI controls can subscribe to it directly.
		/// </summary>
		public void    forcerRefus(object sender, EventArgs e)
		{
			forcerRefus();
		}

		/// <summary>
		/// Sends the special forcer-refus ident straight to the checkAcces worker. This skips the
		/// state, repeat and special-badge checks of onNewBadge. An error while getting the ident
		/// is shown as a local result.
		/// </summary>
		public void    forcerRefus()
		{
			CheckAccesInfos ca = null;
          
			string ident = "";
			int readerID = _readerID;
			try
			{
				ident = Badge.GetBadgeForcerRefusOK();
				setState(State.checkingAccess);
				if ( EventOnCheckingAccess != null )
				{
					EventOnCheckingAccess(this,null);
				}
				Application.DoEvents();
				WaitCallback wCallback = new WaitCallback(checkAcces);
				ThreadPool.QueueUserWorkItem(wCallback, new SendCheckAccesInfo(ident, _readerID));
			}
			catch(AccesException ex)
			{
				logDebug("Erreur de controle d'acces : " + ex.Code.ToString());
				ca = new CheckAccesInfos(new SendCheckAccesInfo(ident,readerID));
				ca.codeRetour = ex.Code;
				treatCheckAccesResult(ca);
			}
			catch (Exception ex)
			{
				logDebug("Erreur de controle d'acces : " + ex.Message);
				ca = new CheckAccesInfos(new SendCheckAccesInfo(ident,readerID));
				ca.codeRetour = codeAcces.Erreur_inconnue;
				treatCheckAccesResult(ca);
			}
		}

		
		/// <summary>
		/// Thread-pool worker for one access check. Any failure becomes a CheckAccesInfos with a
		/// code: an AccesException keeps its code and message, a communication error gives
		/// ServerNotConnected and marks the server down, and anything else gives Erreur_inconnue.
		/// The result is always treated, and the state then goes back to waitingBadge.
		/// </summary>
		private void checkAcces(object input)
		{
			QUAMERAConsoleCE.addLineWithTimeElapsed_ms_IfDebug2("debut checkAcces ");
			CheckAccesInfos ca = null;
			try
			{

				if ( clientAcces == null )
				{
					connectToServer();
					if ( clientAcces == null )
					{
						throw ( new QUAMERACommunicationException("Le serveur ne répond pas") );
					}
				}
				SendCheckAccesInfo caInfos = (SendCheckAccesInfo) input;
			
					ca = clientAcces.checkAcces(caInfos);
				    // The request stays attached to the result; treatCheckAccesResult uses it to
				    // match serial command replies.
				    ca.inputInfos = caInfos;
					// In secours mode the answer comes from the local client, so it tells nothing
					// about the server link.
					if ( ! MIVENIX.TouchPanelCongig.config.secoursMode )
					{
						setServerConnected(true);
					}
					// Photo errors are only logged, so they cannot turn an answered check into an
					// error result.
					try
					{
						if ( ca.individu != null && ca.individu.havePhoto())
						{
							this.checkPhoto(ca.individu);
						}
					}
					catch (Exception ex)
					{
						logError("Erreur photo : " + ex.Message);
					}
			}
			catch(AccesException ex)
			{
				ca = new CheckAccesInfos((SendCheckAccesInfo) input);
				ca.codeRetour = ex.Code;
				ca.message = ex.Message;
				logError("Erreur de contrôle d'accés : " + ex.Message);
			}
            catch (QUAMERACommunicationException ex)
			{
				setServerConnected(false);
				ca = new CheckAccesInfos((SendCheckAccesInfo) input);
				ca.codeRetour = codeAcces.ServerNotConnected;
				logError(codeAccesStr.toString(ca.codeRetour) + " : " + ex.Message);
			}
			catch (Exception ex)
			{
				ca = new CheckAccesInfos((SendCheckAccesInfo) input);
				ca.codeRetour = codeAcces.Erreur_inconnue;
				ca.message = "Erreur : " + ex.Message ;
				logError("Erreur de contrôle d'accés : " + ex.Message);
			}

			
			try
			{
				treatCheckAccesResult(ca);
			}
			catch(Exception ex)
			{
				displayMessage("Erreur de contrôle d'accés : " + ex.Message);
			}

			
			setState(State.waitingBadge);					

		}

		/// <summary>
		/// With readerID 0, every configured relay opens. Otherwise a relay opens when its
		/// configured reader id is 0, meaning any reader, or equals readerID. Example: with
		/// relay1_lecteurID 0, relay2_lecteurID 2 and readerID 3, only relay 1 opens. An exception
		/// skips the remaining relays and shows a flash message.
		/// </summary>
		protected void openRelays(int readerID)
		{
			try
			{
				if (readerID != 0)
				{
					if (_commandRelay1 != null)
					{
						if (MIVENIX.TouchPanelCongig.config.relay1_lecteurID == 0
							|| MIVENIX.TouchPanelCongig.config.relay1_lecteurID == readerID)
						{
							_commandRelay1.openRelay();
						}
					}
					if (_commandRelay2 != null)
					{
						if (MIVENIX.TouchPanelCongig.config.relay2_lecteurID == 0
							|| MIVENIX.TouchPanelCongig.config.relay2_lecteurID == readerID)
						{
							_commandRelay2.openRelay();
						}
					}
                    if (_commandRelay3 != null)
                    {
                        if (MIVENIX.TouchPanelCongig.config.relay3_lecteurID == 0
                            || MIVENIX.TouchPanelCongig.config.relay3_lecteurID == readerID)
                        {
                            _commandRelay3.openRelay();
                        }
                    }
                    if (_commandRelay4 != null)
                    {
                        if (MIVENIX.TouchPanelCongig.config.relay4_lecteurID == 0
                            || MIVENIX.TouchPanelCongig.config.relay4_lecteurID == readerID)
                        {
                            _commandRelay4.openRelay();
                        }
                    }
				}
				else
				{
					if (_commandRelay1 != null)
					{
						_commandRelay1.openRelay();
					}
					if (_commandRelay2 != null)
					{
						_commandRelay2.openRelay();
					}

                    if (_commandRelay3 != null)
                    {
                        _commandRelay3.openRelay();
                    }

                    if (_commandRelay4 != null)
                    {
                        _commandRelay4.openRelay();
                    }
				}

			}
			catch
			{
				MessageForm.ShowFlash("Impossible d''ouvrir le relais pour libérer l'accès",2500);
			}
		}
			
		/// <summary>
		/// Applies one result, in this order: raise the result event, reset the refusal clock,
		/// reply to the command device, act on the code, update the counter and display, then sync
		/// the server clock. The finally block puts busy states back to waitingBadge even when a
		/// step throws.
		/// </summary>
		protected virtual void treatCheckAccesResult(CheckAccesInfos ca)
		{
			try
			{
				_checkAccesEnd = DateTime.Now;
				QUAMERAConsoleCE.addLineIfDebug2("Temps checAcces ms : " + QUAMERADateTime.timeElapsed_ms(_checkAccesStart,_checkAccesEnd));
				if ( ca != null )
				{
					QUAMERAConsoleCE.addLineIfDebug2("treatCheckAccesResult : " + ca.ToString());
					DoOnCheckAccesResult(ca);

					// Reset on every result, so lastRefus stays recent only when the code below
					// records a refusal.
					resetlastRefus();

					// A reply is sent only when the request carries the number the command device
					// currently holds, so results of reader badges are not sent to it.
					if ( _serialCommand != null 
						&& ca.inputInfos != null 
                        && _serialCommand.serialCommandNum == ca.inputInfos.serialCommandNum)
					{
						try
						{
						_serialCommand.sendCheckAccesResult(ca);
						}
						catch (Exception ex)
						{
							QUAMERAConsoleCE.addLine("Impossible d'envoyer le résultat au périphérique de commande : " + ex.Message);
						}
					}


					if (ca.codeRetour == codeAcces.Passage_Autorise)
					{
						openRelays(ca.readerId);
						playSound(true);
						// A drink ticket is printed only when the result asks for one and a COM
						// printer is configured.
						if ( ca.boissonAdd && MIVENIX.TouchPanelCongig.config.printerCom > 0)
						{
							printTicketBoisson(ca);
						}
                        if (PrinterTouchPanel.instance.hasPrinter && MIVENIX.TouchPanelCongig.config.printTicketPassage)
                        {
                            PrinterTouchPanel.instance.printTicket(ca);
                        }

					}
					else
					{
                        // Print_codeBarre prints a barcode ticket and plays no sound. NotDefined
                        // plays no sound and leaves lastRefus in the past.
                        if (ca.codeRetour == codeAcces.Print_codeBarre)
                        {
                            printCodeBarre(ca);
                        }
                        else if (ca.codeRetour != codeAcces.NotDefined)
                        {
                            playSound(false);
                            lastRefus = DateTime.Now;
                        }
					}

					// When periodic count polling is on (a non-zero interval), the timer updates
					// the counter, so results do not.
					if ( _compteur != null && MIVENIX.TouchPanelCongig.config.ckeckCountPassageInterval_ms == 0)
					{
						if ( MIVENIX.TouchPanelCongig.config.compteurLecteurSeul)
						{
							_compteur.displayCount(ca.countPassageOnReader);
						}
						else
						{
							_compteur.displayCount(ca.countPassageOnService);
						}
					}

					if ( _afficheur != null )
					{
						try
						{
						_afficheur.displayTempMessage(DisplayClass.toAfficheur(ca));
						}
						catch
						{
						}
					}
					// A null server date in the result leaves the local server clock as it is.
					if ( !QUAMERADateTime.isNull(ca.dateheureServeur))
					{
						ServeurDateTime.set_ifDifferent(ca.dateheureServeur);
					}
				}
			}
			finally
			{
				switch ( programState )
				{
					case State.checkingAccess:
					case State.checkActionTodo:
						setState(State.waitingBadge);					
						break;
				}
			}
		}

		#region "printer"
		/// <summary>
		/// Printer for barcode and drink tickets. It is created on the first print and is null
		/// before that.
		/// </summary>
		public PrinterCustomTGCodeBarreSerial printerCodeBarre
		{
			get{return _printer;}
		}
		/// <summary>
		/// Any error, such as a null individual or a codeBarre that long.Parse rejects, is logged
		/// and shown as a flash message.
		/// </summary>
		private void printCodeBarre(CheckAccesInfos ca)
		{
			try
			{
				if ( _printer == null )
				{
					_printer = new PrinterCustomTGCodeBarreSerial(MIVENIX.TouchPanelCongig.config.printerCom,MIVENIX.TouchPanelCongig.config.ticketTitre);
				}
				_printer.print(ca.individu.NomPrenom,long.Parse(ca.codeBarre));
			}
			catch (Exception ex)
			{
				QUAMERAConsoleCE.addLineIfDebug1("Impossible d'imprimer un ticket : " + ex.Message);
				MessageForm.ShowFlash("Impossible d'imprimer un ticket");
			}
		}

		private void printTicketBoisson(CheckAccesInfos ca)
		{
			try
			{
				if ( _printer == null )
				{
					_printer = new PrinterCustomTGCodeBarreSerial(MIVENIX.TouchPanelCongig.config.printerCom,MIVENIX.TouchPanelCongig.config.ticketTitre);
				}
				_printer.printTicketBoisson(ca.individu.NomPrenom);
			}
			catch (Exception ex)
			{
				QUAMERAConsoleCE.addLineIfDebug1("Impossible d'imprimer un ticket : " + ex.Message);
				MessageForm.ShowFlash("Impossible d'imprimer un ticket");
			}
		}
		#endregion
		
		/// <summary>
		/// Lance l'evenement EventOnCheckAccesResult à la fin du contrôle d'accès
		/// </summary>
		/// <param name="ca"></param>
		protected void DoOnCheckAccesResult(CheckAccesInfos ca)
		{
			if ( EventOnCheckAccesResult != null )
			{
				EventOnCheckAccesResult(this, new CheckAccesInfosEventArgs(ca));
			}
			
		}

		/// <summary>
		/// Synchronous. It goes through clientAcces, so in secours mode the passage is saved
		/// through the secours client.
		/// </summary>
		public void savePassageDone(PassageInfos v_passageInfos, bool waitReponse)
		{
			clientAcces.savePassageDone(v_passageInfos,waitReponse);
		}

		/// <summary>
		/// Hands the current client, secours or main, to the static version.
		/// </summary>
		protected void checkPhoto(IndivInfoBase indiv)
		{
            checkPhoto(indiv, clientAcces);
        }
        /// <summary>
        /// Reconciles indiv.photo with the newest local file for that individual. While
        /// photoIdemServeur stays true, the photo in memory is written under the server date and
        /// the file found earlier is deleted. The flag turns false only when the local file is
        /// loaded instead; then nothing is written or deleted. File errors in the final step are
        /// ignored.
        /// </summary>
        public static void checkPhoto(IndivInfoBase indiv, ClientAcces v_clientAcces)
        {
			string filename = "";
			bool photoIdemServeur = true;
				
			// Gives DateTime(0) and an empty filename when no local file exists.
			DateTime photoDate = getDatePhotoFromFile(indiv.ID, ref filename); 
                
			// With no server photo date, the flag simply stays true.
			if ( MIVENIX.MIVENIXCommon.isNullDate(indiv.photoDate) )
			{
				photoIdemServeur = true;
			}
			else
			{
				if ( indiv.photo == null )
				{
					// la photo peut avoir été chargé par le serveur de donnée en même temps que la liste des individus
					if ( QUAMERADateTime.compareDateHeureMinute(photoDate, indiv.photoDate) >= 0
                         || MIVENIX.TouchPanelCongig.config.serverAccesType==ServerAccesType.serial)
					{
						// Runs when the local file is at least as recent as the server date,
						// compared to the minute, or in serial mode, where photos are never
						// requested from the server.
						byte[] photo = getPhotoIndivFromFile(filename);
						indiv.photo = photo;
						photoIdemServeur = false;
					}
				}
				else if ( QUAMERADateTime.compareDateHeureMinute(photoDate, indiv.photoDate) <= 0 )
				{
					photoIdemServeur = true;
				}
			}
			// Still no photo: fetch it from the server, except in serial mode or when no client
			// was given.
			if ( indiv.photo == null && indiv.havePhoto() && MIVENIX.TouchPanelCongig.config.serverAccesType != ServerAccesType.serial && v_clientAcces != null)
			{
				indiv.photo = v_clientAcces.getPhoto(indiv.ID);
			}

			try
			{
				if ( indiv.photo != null )
				{
					if ( photoIdemServeur )
					{
						savePhotoIndivToFile(indiv.ID, indiv.photoDate, indiv.photo);
					}
				}

				// When filename is empty, File.Exists returns false and nothing is deleted.
				if ( photoIdemServeur )
				{
					if (File.Exists(filename) )
					{
						File.Delete(filename );
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Both display helpers do nothing when no handler is subscribed.
		/// </summary>
		protected void displayMessage(string msg)
		{
			if ( EventDisplayMessage != null )
			{
				EventDisplayMessage(msg);
			}
		}
		protected void displayError(string msg)
		{
			if ( this.EventDisplayError != null )
			{
				this.EventDisplayError(msg);
			}
		}

		/// <summary>
		/// Handler form of treatCheckAccesResult. It swallows every exception, so the code raising
		/// the event never sees one.
		/// </summary>
		private void treatCheckAccesResultAsynch(object sender, CheckAccesInfosEventArgs e)
		{
			try
			{
				if ( e != null )
				{
					treatCheckAccesResult(e.checkAccesInfos);
				}
			}
			catch
			{
			}
		}

		#region "accès "

		/// <summary>
		/// Builds a refusal for the forcer-refus badge locally, without calling the server.
		/// </summary>
		CheckAccesInfos getRefuserBadgeForcerRefusInfos(string v_badge) 
		{
			CheckAccesInfos ret = new CheckAccesInfos();
			ret.codeRetour = codeAcces.Pas_De_Passage;
			ret.badge = new BadgeBase();
			ret.badge.Type = BadgeType.BadgeTechnique;
			ret.badge.Fonction = BadgeFonction.FB_ForcerRefus;
			return ret;
        }

		/// <summary>
		/// Builds an authorised result for a test-opening badge locally, so treatCheckAccesResult
		/// opens the relays and plays the OK sound without asking the server.
		/// </summary>
		CheckAccesInfos getEssaiOuvertureInfos()
		{
			CheckAccesInfos ret = new CheckAccesInfos();
			ret.codeRetour = codeAcces.Passage_Autorise;
			ret.badge = new BadgeBase();
			ret.badge.Fonction = BadgeFonction.FB_EssaiOuverture;
			ret.badge.Type = BadgeType.BadgeTechnique;
			return ret;
		}

		/// <summary>
		/// Raises eventOpenManualForm and returns true when the manual form must open; without a
		/// handler it returns false. v_badge is not changed despite being passed by ref. A
		/// forcer-refus badge opens the form when no refusal happened within forcerRefusDelay_ms,
		/// or when the previous badge was also forcer-refus. A configured manual badge always opens
		/// it.
		/// </summary>
		bool checkIfOpenManualForm( ref string v_badge) 
		{
            bool op = false;

			// When running from the IDE, the delay is forced to 19000 ms, overwriting the value in
			// the shared config.
			if ( QUAMERADebug.executionFromEDI )
			{
				MIVENIX.TouchPanelCongig.config.forcerRefusDelay_ms = 19000;
			}

			if ( eventOpenManualForm != null) 
			{
				BadgeFonction bf = GetBadgeFonction(v_badge);
				if ( bf == BadgeFonction.FB_ForcerRefus )
				{
					// Example: with a delay of 5000 ms and a refusal 3 s ago, lastRefus plus 5 s
					// is still 2 s in the future. The form then opens only if the previous badge
					// was also forcer-refus.
					if ( lastRefus.AddMilliseconds(MIVENIX.TouchPanelCongig.config.forcerRefusDelay_ms) < DateTime.Now)
					{
						op = true;
					}
					else if ( lastBadgeIsForcerRefus )
					{
						op = true;
					}
				}
				else if (MIVENIX.TouchPanelCongig.config.isBadgeManual(v_badge))
				{
                    op = true;
				}
			}

			if ( op ) 
			{
				eventOpenManualForm(this,null);
			}
			return op;
		}
        /// <summary>
        /// Returns true for a config badge whether or not a handler is attached, so onNewBadge
        /// stops processing that badge either way.
        /// </summary>
        bool checkIfOpenConfigForm(string v_badge)
        {
            if (MIVENIX.TouchPanelCongig.config.isBadgeConfig(v_badge))
            {
                if (eventOpenConfigForm != null)
                {
                    eventOpenConfigForm(this, null);
                   
                }
                 return true;
            }
            return false;

        }
		/// <summary>
		/// The configured forcer-refus badge is checked first; otherwise Badge parses the ident.
		/// Any error while parsing gives FB_Inconnue instead of an exception.
		/// </summary>
		MIVENIX.BadgeFonction GetBadgeFonction(string v_badge) 
		{
			try
			{
				if ( MIVENIX.TouchPanelCongig.config.isBadgeForcerRefus(v_badge))
				{
					return MIVENIX.BadgeFonction.FB_ForcerRefus;
				}
				MIVENIX.Badge b = new MIVENIX.Badge(v_badge);
				return b.Fonction;
			}
			catch
			{
				return MIVENIX.BadgeFonction.FB_Inconnue;
			}
		}
		#endregion

		#region "mise à jour du programme"

        /// <summary>
        /// One-shot timer: each elapsed call arms it again, so two runs never overlap even when
        /// checkActionToDo is slow. An interval of 0 means it is never started.
        /// </summary>
        private void startTimerCheckActionToDo()
        {
            if (_timerCheckActionInterval_ms == 0) return;

            if (_timerCkeckActionToDo == null)
            {
                _timerCkeckActionToDo = new Timer(new TimerCallback(timerCheckActionToDo_elapsed), null, _timerCheckActionInterval_ms, Timeout.Infinite);
            }
            else
            {
                _timerCkeckActionToDo.Change(_timerCheckActionInterval_ms, Timeout.Infinite);
            }
        }

        private void stopTimerCheckActionToDo()
        {
            if (_timerCkeckActionToDo != null)
            {
                _timerCkeckActionToDo.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Skips the work when the panel is busy, but always arms the timer again.
        /// </summary>
        private void timerCheckActionToDo_elapsed(object state)
        {
            if (action_allowed())
            {
                checkActionToDo();
            }
            startTimerCheckActionToDo();
        }
		/// <summary>
		/// check if serveur have to order program tasks (such as loading photo or new text files)
		/// </summary>
		public void checkActionToDo()
		{
			// Runs only when the panel is idle and a client exists. The state is set to
			// checkActionTodo without an event, and onNewBadge waits for it to clear. At the end
			// the state is set to waitingBadge, not back to the earlier state.
			if ( ! action_allowed()) return;
			if ( clientAcces == null) return;
			try
			{
				programState = State.checkActionTodo;
				
				// Handles at most one command per poll. A command not listed below does nothing.
				CheckAccesCommand.Command command = clientAcces.getActionToDo(_readerID);

				switch (command )
				{
                    case CheckAccesCommand.Command.ACTION_LOAD_ALL_PHOTO:
						// Synchronous and possibly long: the whole photo download runs inside this
						// check.
						loadAllPhotosToFile(null);
						break;
                    // Starts an asynchronous list load that asks the server and includes photo
                    // information.
                    case CheckAccesCommand.Command.ACTION_LOAD_INDIVIDU:
						loadListIndividus(true, true,true, null);
						break;					
					case CheckAccesCommand.Command.ACTION_LOAD_MAJ :
						// The restart is requested whatever loadMAJ returns.
						loadMAJ();
						restartProgram(RestartAction.majfromserveur);
						break;
                    case CheckAccesCommand.Command.ACTION_GET_CONFIG :
						checkConfigFromServeur();
						break;
                    case CheckAccesCommand.Command.ACTION_RESTART:
						restartProgram(RestartAction.restart);
						break;
				}
			}
			catch(Exception ex)
			{
				logDebug("Erreur timerCkeckActionToDo ... " +  ex.Message);
			}

			programState = State.waitingBadge;
		}
		
		/// <summary>
		/// Shows a wait form during the download. The finally block hides it and returns to
		/// waitingBadge even when loadMAJ throws. Returns false when there is no client.
		/// </summary>
		private bool loadMAJ()
		{
			if ( clientAcces == null ) return false;
			setState(State.loadMAJ);
			try
			{
				WaitForm.Show("Téléchargement des fichiers en cours. "
					+ QUAMERA.RalteVanFunctions.AddNewLine("Attention : si le programme reste bloqué. Redémarrer le serveur et relancer la mise à jour (sans refermer le programme TouchPanel)"));
				bool majOK = clientAcces.loadMAJ();
				logInfo("Fichier de mise à jour chargés, le programme va être mis à jour ");
				return majOK;
			}
			finally
			{
				WaitForm.Hide();
				setState(State.waitingBadge);
			}
		}

		/// <summary>
		/// Same pattern as loadMAJ, but calls loadFiles on the client.
		/// </summary>
		private bool loadFiles()
		{
			if ( clientAcces == null ) return false;
			setState(State.loadMAJ);
			try
			{
				WaitForm.Show("Téléchargement des fichiers en cours. "
					+ QUAMERA.RalteVanFunctions.AddNewLine("Attention : si le programme reste bloqué. Redémarrer le serveur et relancer la mise à jour (sans refermer le programme TouchPanel)"));
				bool majOK = clientAcces.loadFiles();
				logInfo("Fichier de mise à jour chargés, le programme va être mis à jour ");
				return majOK;
			}
			finally
			{
				WaitForm.Hide();
				setState(State.waitingBadge);
			}
		}

        /// <summary>
        /// Same wait-form pattern for sending one file. Does nothing when there is no client.
        /// </summary>
        public void sendFile(string pathfilename)
        {
            if (clientAcces == null) return;
            setState(State.loadMAJ);
            try
            {
                WaitForm.Show("Envoi de fichiers en cours");
                clientAcces.sendFile(pathfilename);
                logInfo("Fichier envoyé " );
                WaitForm.Hide();
             }
            finally
            {
                WaitForm.Hide();
                setState(State.waitingBadge);
            }
        }


        /// <summary>
        /// envoie un fichier par la connexion au serveur, même en mode secours (export des passages secours)
        /// </summary>
        internal void sendFileToServeur(string pathfilename)
        {
            // Uses _clientAcces rather than clientAcces, so the file goes to the server even in
            // secours mode. Throws when no connection can be built.
            if (_clientAcces == null)
            {
                connectToServer();
            }
            if (_clientAcces == null)
            {
                throw new QUAMERACommunicationException("Serveur non connecté");
            }
            _clientAcces.sendFile(pathfilename);
        }

		/// <summary>
		/// Passage by individual id from the command device. The id is sent as the ident with the
		/// manual flag, and the command number is kept for the reply. In secours mode the request
		/// is stamped with the server time. It also ends any forcer-refus sequence.
		/// </summary>
		public void doPassageIndividu(object sender, IndividuEventArgs e)
		{
			try
			{
				logDebug("Passage individu id : " + e.id.ToString());
				lastBadgeIsForcerRefus = false;
                SendCheckAccesInfo caInfos= new SendCheckAccesInfo(e.id.ToString(), _readerID, true, false);
                caInfos.serialCommandNum = e.serialCommandNum;
                if (isSecoursMode)
                {
                    caInfos.dateTime = MIVENIX.ServeurDateTime.getDateTime();
                }
                callCheckAccesAsynchrone(caInfos);
            }
			catch
			{
				logError("Erreur de passage individu ");
			}
		}
		/// <summary>
		/// Manual passage chosen on screen. The ident overload of callCheckAccesAsynchrone adds the
		/// secours time stamp.
		/// </summary>
		public void doManualAccess(int indivID)
		{
			try
			{
				logDebug("Passage manuel individu id : " + indivID.ToString());
				lastBadgeIsForcerRefus = false;
				callCheckAccesAsynchrone(indivID.ToString(),_readerID,true, false);
			}
			catch
			{
				logError("Erreur de passage manuel " );
			}
		}
		#endregion

		#region "gestion individus"

		public DateTime lastLoadFromServeur
		{
			get
			{
				return _lastLoadFromServeur;
			}
		}

		/// <summary>
		/// False when no config is loaded.
		/// </summary>
		private bool loadListIndividuFromServeurWithMethodTextFile
		{
			get
			{
                return MIVENIX.TouchPanelCongig.config != null && MIVENIX.TouchPanelCongig.config.loadListIndividuFromServeurWithMethodTextFile;
			}
		}
		/// <summary>
		/// Gets or sets list of all individus
		/// <remark>
		/// Set this value in protected manner because it is used by differents thread
		/// </remark>
		/// </summary>
		public ListIndividuInfo listIndividus
		{
			// Only the setter takes the lock. Readers get the current reference without waiting.
			get
			{
				return _listIndividus;
			}
			set
			{
				lock ( _lockListIndividu )
				{
					_listIndividus = value;
				}
			}
		}

		/// <summary>
		/// Loads all active individus
		/// </summary>
		/// <param name="withHavePhotoInfo"></param>
		public void loadListIndividus(bool asynch, bool withHavePhotoInfo, bool v_loadListIndividuFromServeur,ProgressDelegate progress)
		{
			
			// neverLoadListIndividusFromServeur overrides whatever the caller asked for.
			bool __loadListIndividuFromServeur = v_loadListIndividuFromServeur;

			if ( MIVENIX.TouchPanelCongig.config.neverLoadListIndividusFromServeur)
			{
				__loadListIndividuFromServeur = false;
			}

			// The text-file method forces the asynchronous path even when asynch is false;
			// progress is not used on that path.
			bool __asynch = (asynch || loadListIndividuFromServeurWithMethodTextFile );
			if (__asynch)
            {
                loadListIndividusAsynch(withHavePhotoInfo, __loadListIndividuFromServeur, loadListIndividuFromServeurWithMethodTextFile);
            }
            else
            {
                loadListIndividusSynch(withHavePhotoInfo, __loadListIndividuFromServeur, progress);
            }
		}

        /// <summary>
        /// Synchronous load in state loadIndividus. The server is asked only when it is connected,
        /// a server load was requested, a client exists and the config allows it. After loading:
        /// the weekly photo cleanup check, the secours list update, and a badges-file fetch when
        /// the list came from the server. During start the state stays starting with no event;
        /// otherwise it returns to waitingBadge with one.
        /// </summary>
        public void loadListIndividusSynch(bool withHavePhotoInfo, bool v_loadListIndividuFromServeur, ProgressDelegate progress)
		{
			State prevState = programState;
			setState(State.loadIndividus);
			try
			{
				loaderListIndividusSynch = new LoadListIndividusSynch();
				loaderListIndividusSynch.loadListIndividus(clientAcces, withHavePhotoInfo, serverConnected && v_loadListIndividuFromServeur && clientAcces != null && ! MIVENIX.TouchPanelCongig.config.neverLoadListIndividusFromServeur, progress);

				listIndividus= loaderListIndividusSynch.listIndividus;
				if ( loaderListIndividusSynch.loadedFromServeur )
				{
					_lastLoadFromServeur = ServeurDateTime.getDateTime();
				}
				deletePhotosWithoutIndividuIfisTime(progress);
				if ( _secours != null )
				{
					_secours.listIndividus = this.listIndividus ;
				}

				if ( MIVENIX.TouchPanelCongig.config.loadFichierBadgesfromServeur && loaderListIndividusSynch.loadedFromServeur)
				{
					loadFichierBadgesFromServeurAsynch();
				}


			}
			finally
			{
					if ( prevState == State.starting )
					{
						programState = State.starting;
					}
					else
					{
						setState(State.waitingBadge);
					}
			}
		}
		/// <summary>
		/// Launches loading of all active individus
		/// </summary>
		/// <param name="withHavePhotoInfo"></param>
		public void loadListIndividusAsynch(bool withHavePhotoInfo, bool v_loadListIndividuFromServeur, bool methodTextFile)
		{
			// Starts the loader and returns at once; loadListIndividuAsynch_loadEnded applies the
			// result. Errors while starting are only logged.
			try
			{
				QUAMERAConsoleCE.addLineIfDebug2("debut loadListIndividusAsynch");
				loaderListIndividuAsynch = new LoadListIndividuAsynch();
				loaderListIndividuAsynch.loadEnded += new EventHandler(loadListIndividuAsynch_loadEnded);
                if (v_loadListIndividuFromServeur)
                {
                    if (methodTextFile)
                    {
                        loaderListIndividuAsynch.loadAsynchfromServeurTextFile();
                    }
                    else
                    {
                        loaderListIndividuAsynch.loadAsynch(true);
                    }
                }
                else
                {
                    loaderListIndividuAsynch.loadAsynch(false);
                }
			}
			catch(Exception ex)
			{
				logError(ex.Message);
			}
		}

        /// <summary>
        /// Completion of an asynchronous load. The list is replaced only when the loader produced
        /// one, so a failed load keeps the previous list. The cleanup, secours update and end event
        /// run in every case. The badges file is fetched only after a successful server load.
        /// </summary>
        private void loadListIndividuAsynch_loadEnded(object sender, EventArgs e)
		{
			QUAMERAConsoleCE.addLineIfDebug2("loadListIndividuAsynch_loadEnded");
			// This local variable hides the field of the same name and refers to the loader that
			// raised the event.
			LoadListIndividuAsynch loaderListIndividuAsynch = (LoadListIndividuAsynch) sender;
			if ( loaderListIndividuAsynch.listIndividus != null )
			{
				listIndividus= loaderListIndividuAsynch.listIndividus;
				if ( loaderListIndividuAsynch.loadedFromServeur )
				{
					_lastLoadFromServeur = ServeurDateTime.getDateTime();
				}
			}
			deletePhotosWithoutIndividuIfisTime(null);

			if ( _secours != null )
			{
				_secours.listIndividus = this.listIndividus ;
			}
			if ( MIVENIX.TouchPanelCongig.config.loadFichierBadgesfromServeur && loaderListIndividuAsynch.loadedFromServeur && loaderListIndividuAsynch.listIndividus != null)
			{
				loadFichierBadgesFromServeurAsynch();
			}

			if (loadListIndividuEnded != null)
			{
				this.loadListIndividuEnded(null, null);
			}
		}

        /// <summary>
        /// Synchronous. It replaces listIndividus, but unlike the other load paths it does not pass
        /// the new list to the secours data.
        /// </summary>
        public void loadListIndividusFromTextFile(string filename)
		{
			LoadListIndividusSynch loaderListIndividuFromFile = new LoadListIndividusSynch();
			loaderListIndividuFromFile.loadListIndividusFromTextFile(filename);
			this.listIndividus = loaderListIndividuFromFile.listIndividus;
		}

        /// <summary>
        /// Downloads the individuals file and loads it. Errors, including a null client, are only
        /// logged.
        /// </summary>
        public void loadFichierIndividusFromServeur()
		{
			try
			{
				string filename = clientAcces.loadFichierIndividuFromServeur();
				loadListIndividusFromTextFile(filename);
			}
			catch (Exception ex)
			{
				logError(ex.Message);
			}
		}

		/// <summary>
		/// Starts the download and returns. When it ends, the badges table is reloaded from the
		/// file.
		/// </summary>
		public void loadFichierBadgesFromServeurAsynch()
		{
			try
			{
				LoadFichierBadgeAsynch asynch = new LoadFichierBadgeAsynch();
				asynch.ended += new QUAMERATimeOutThreadAction.EndedEventHandler(loadFichierBadgesAsynch_loadEnded);
				asynch.execute();
			}
			catch (Exception ex)
			{
				logError(ex.Message);
			}
		}

		private void loadFichierBadgesAsynch_loadEnded(object sender, QUAMERATimeOutThreadAction.EndedEventArgs e)
		{
			try
			{
				BadgesTable.LoadFichierBadges();
			}
			catch
			{
				Console.WriteLine("Impossible de charger le fichier badges");
			}

			// Raised even when loading the badges table failed.
			if ( loadFichierBadgesEnded != null )
			{
				this.loadFichierBadgesEnded(null, null);
			}
		}
		#endregion

        #region "photo"
        /// <summary>
        /// Reloads the list synchronously from the server, then walks it. For each individual with
        /// a photo, it downloads the photo only when the server date and the local file date differ
        /// to the minute, and deletes the older file. Errors for one individual are logged and the
        /// loop continues. The state is loadPhotos during the loop and waitingBadge afterwards.
        /// </summary>
        public void loadAllPhotosToFile(ProgressDelegate progress)
        {
            if (clientAcces == null) return;

            loadListIndividus(false, true,true,progress);
            
            if ( progress != null )
			{
				progress(listIndividus.individus.Count, 0, "Chargement des photos à partir du serveur ....");
			}
            

            setState(State.loadPhotos);
            try
            {
                stopLoadPhoto = new AutoResetEvent(false);
                // Checked before each individual with a zero timeout, so a Set from another thread
                // stops the loop without any wait.
                for (int i = 0; i < listIndividus.individus.Count; i++)
                {
                    if (stopLoadPhoto.WaitOne(0, false))
                    {
                        break;
                    }
					if ( progress != null )
					{
						 progress(listIndividus.individus.Count, i, string.Empty);
					}
                    IndivInfoBase indiv = (IndivInfoBase)listIndividus.individus[i];
                    if ( indiv.ID== 22726)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    if (indiv.havePhoto())
                    {
                        try
                        {
                            string filename = "";
                            DateTime photoDate = getDatePhotoFromFile(indiv.ID, ref filename);

                            // A missing local file gives DateTime(0), which differs from any real
                            // date, so the photo is downloaded.
                            if (QUAMERADateTime.compareDateHeureMinute(indiv.photoDate, photoDate) != 0)
                            {
                                byte[] photo = clientAcces.getPhoto(indiv.ID);
                                savePhotoIndivToFile(indiv.ID, indiv.photoDate, photo);
                                if (filename != "")
                                {
                                    File.Delete(filename);
                                }
                            }

                        }
                        catch
                        {
                            logError("Erreur de chargement de la photo de : " + indiv.NomPrenom);

                        }
                    }
				}
            }
			finally
			{
				setState(State.waitingBadge);
			}

            if (loadPhotoEnded != null ) loadPhotoEnded.Set();
        }
        /// <summary>
        /// Downloads one photo and saves it under the given date. Does nothing when there is no
        /// client.
        /// </summary>
        public void loadPhotoIndivAndSaveToFile(int indivID,DateTime _vdatephoto)
        {
            if (clientAcces == null) return;
            savePhotoIndivToFile(indivID, _vdatephoto, clientAcces.getPhoto(indivID));
        }

        /// <summary>
        /// Files go in the individual's directory, named "&lt;id&gt;.dd-MM-yyyy-HHhmm.jpg";
        /// getDatePhotoFromFile depends on that layout. FileMode.Create overwrites a file of the
        /// same name, and a null photo throws.
        /// </summary>
        public static void savePhotoIndivToFile(int indivID,DateTime v_datePhoto, byte[] photo)
        {
            string dir = PhotosPath.dir(indivID);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string fileName = indivID.ToString() + "." + v_datePhoto.ToString("dd-MM-yyyy-HH'h'mm") + ".jpg";
            FileStream f = new FileStream(QUAMERAFileNameFunctions.Concat(dir, fileName), FileMode.Create);
            try
            {
                f.Write(photo, 0, photo.Length);
            }
            finally
            {
                f.Close();
            }
        }

        /// <summary>
        /// Returns the newest date found among file names "&lt;id&gt;.*.jpg" and sets v_filename to
        /// that file. With no file it returns DateTime(0) and an empty name. A name whose date
        /// cannot be parsed still sets v_filename, until a later file with a newer date replaces
        /// it.
        /// </summary>
        public static DateTime getDatePhotoFromFile(int indivID, ref string v_filename)
        {
            v_filename = "";
            DateTime ret = new DateTime(0);
            if (Directory.Exists(PhotosPath.dir(indivID)))
            {
                DateTime filedate = new DateTime(0);

                string pattern = indivID.ToString() + ".*.jpg";
                string[] files = Directory.GetFiles(PhotosPath.dir(indivID), pattern);
                foreach (string file in files)
                {
                    string fn = Path.GetFileName(file);
                    try
                    {
                        // Takes the 16 characters after the first dot, "dd-MM-yyyy-HHhmm": the day
                        // at offset 0, month at 3, year at 6, hour at 11 and minute at 14. A
                        // shorter name throws and ends up in the catch.
                        string datestr = fn.Substring(fn.IndexOf('.') + 1, 16);
                        int day = int.Parse(datestr.Substring(0, 2));
                        int month = int.Parse(datestr.Substring(3, 2));
                        int year = int.Parse(datestr.Substring(6, 4));
                        int hour = int.Parse(datestr.Substring(11, 2));
                        int minute = int.Parse(datestr.Substring(14, 2));
                        filedate = new DateTime(year, month, day, hour, minute, 0);
                        if (filedate > ret)
                        {
                            ret = filedate;
                            v_filename = file;
                        }
                    }
                    catch
                    {
                        v_filename = file;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns null for an empty or missing file name and on any read error.
        /// </summary>
        public static byte[] getPhotoIndivFromFile(string v_filename)
        {
            if (v_filename == null || v_filename == "" || !File.Exists(v_filename)) return null;
            byte[] ret = null;
            try
            {

                FileStream f = new FileStream(v_filename, FileMode.Open);
                MemoryStream ms = new MemoryStream();
                try
                {
                    // Reads in blocks of at most 3000 bytes, sizing the last block to what
                    // remains. Example: a 7000-byte file is read as 3000, 3000 and 1000 bytes.
                    while (f.Position < f.Length)
                    {
                        byte[] buff = null;
                        if (f.Position + 3000 > f.Length)
                        {
                            buff = new byte[(f.Length - f.Position)];
                        }
                        else
                        {
                            buff = new byte[3000];
                        }
                        int count = f.Read(buff, 0, buff.Length);
                        ms.Write(buff, 0, count);
                    }
                    ret = ms.ToArray();
                }
                finally
                {
                    f.Close();
                    ms.Close();
                }
            }
            catch
            {
            }
            return ret;

        }
        /// <summary>
        /// Returns the newest local photo of the individual, or null when none exists or reading
        /// fails.
        /// </summary>
        public byte[] getPhotoIndivFromFile(int indivID)
        {
            byte[] ret = null;
            try
            {
                string filename = "";
                DateTime date = getDatePhotoFromFile(indivID, ref filename);
                if (filename != "")
                {
                    return getPhotoIndivFromFile(filename);
                }
            }
            catch
            {
             }
            return ret;
        }
        public byte[] testgetPhotoFromServeur(int individu)
        {
            if (clientAcces == null) return null;
            return clientAcces.getPhoto(individu);
        }

        /// <summary>
        /// Counts .jpg files in the photos root and its direct subdirectories.
        /// </summary>
        public int getCountPhotos()
        {
            ArrayList files = getFilesWithSubDirs(PhotosPath.dir(), "*.jpg");
            return files.Count;
        }

        /// <summary>
        /// Lists matches in dir and one level of subdirectories only; deeper files are not
        /// returned.
        /// </summary>
        public ArrayList getFilesWithSubDirs(string dir, string pattern)
        {
            ArrayList ret = new ArrayList();
            string[] files = Directory.GetFiles(dir, pattern);
            foreach (string file in files)
            {
                ret.Add( file);
            }
            string[] dirs = Directory.GetDirectories(dir, "*");
            foreach (string adir in dirs)
            {
                string[] fdirs = Directory.GetFiles(adir, pattern);
                foreach (string file in fdirs)
                {
                    ret.Add(file);
                }
            }
            return ret;
        }


        #endregion

		#region "deleteFiles"
		/// <summary>
		/// Returns true on the first call made on a Monday, by server date, and false on every call
		/// after that.
		/// </summary>
		bool deletePhotosAuto_isTime()
		{
			if ( ServeurDateTime.getDate().DayOfWeek == DayOfWeek.Monday )
			{
				if ( ! _deletePhotoDone )
				{
					_deletePhotoDone = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Called after each list load. Errors are swallowed, so a failed cleanup cannot break the
		/// load.
		/// </summary>
		public void  deletePhotosWithoutIndividuIfisTime(ProgressDelegate progress)
		{
			try
			{
				if ( deletePhotosAuto_isTime() )
				{
					if ( progress != null)
					{
						progress(0,0,"Suppression des photos sans individus ...");
					}
					deletePhotosWithoutIndividu();
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// A photo's individual id is the file name up to its first dot. The file is deleted when
		/// no individual in listIndividus has that id. Files whose names do not parse are skipped.
		/// Returns how many files were deleted. With an empty list, every photo with a numeric name
		/// is deleted.
		/// </summary>
		public int deletePhotosWithoutIndividu()
		{
			int countDeleted = 0;
			 QUAMERAConsoleCE.addLine("Suppression des photos sans individus");
			ArrayList files = getFilesWithSubDirs(config.getPhotosPath(), "*.jpg");
			foreach ( string file in files )
			{
                try
                {
                    string name = Path.GetFileName(file);
                    string[] tab = name.Split('.');
                    int indivId = int.Parse(tab[0]);
                    bool found = false;
                    foreach (IndivInfoBase indiv in this.listIndividus.individus)
                    {
                        if (indiv.ID == indivId)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        File.Delete(file);
                        countDeleted++;
                    }
                }
                catch
                {
                }
			}

				
			return countDeleted;
		}

		/// <summary>
		/// Recursively removes the whole photos tree. Directory.Delete throws when the directory
		/// does not exist.
		/// </summary>
		public void deleteAllPhotos()
		{
			Directory.Delete(PhotosPath.dir(),true);
		}

		#endregion

        /// <summary>
        /// The sound player is created on first use.
        /// </summary>
        protected void playSound(bool accesOK)
		{
			if ( _soundTC == null )
			{
				_soundTC = new  SoundTC() ;
			}
			_soundTC.playSoundOK(accesOK);
		}

		protected void logError(string msg)
		{
			QUAMERAConsoleCE.addLine( msg );
		}

		protected void logInfo(string msg)
		{
			QUAMERAConsoleCE.addLine( msg, QUAMERAConsoleCE.LogLevel.info);
		}

		protected void logDebug(string msg)
		{
			QUAMERAConsoleCE.addLineIfDebug1(msg);
		}


		protected void logDebug2(string msg)
		{
			QUAMERAConsoleCE.addLineIfDebug2(msg);
		}
		#region "start/stop"
		/// <summary>
		/// Starts connection to server and checks badge once
		/// </summary>
		public void start()
		{
			try
			{
				// Badges are dropped while the state is starting. The state moves to waitingBadge
				// only after every step below has run, or to error when one of them throws.
				programState = State.starting;
				// In secours mode no server connection is attempted; the secours client is created
				// instead.
				_connectToServer = new ConnectToServer(this);

				if ( isSecoursMode)
				{
					createClientSecours();
				}
				else
				{
					_connectToServer.connect();
				}


				QUAMERAConsoleCE.addLineIfDebug2("Apres _connectToServer.connect()");


				// Creates readers, relays, counters and printers. It must run before
				// openBadgeReaders, so that OnBadge is wired to onNewBadge before the first read.
				initFromConfig();

				try
				{
					BadgesTable.LoadFichierBadges();
				}
				catch
				{
				}
				openBadgeReaders();
				try
				{
					// Needs a connected server or secours mode. A failure is logged and start
					// carries on.
					loadCountPassage();
				}
				catch
				{
					logError("Impossible de charger le compte des passages");
				}
				QUAMERAConsoleCE.addLineIfDebug2("loadCountPassage");

				// actions demandées par le serveur (ASK_ACTION_TODO) : toutes les 10 s si la configuration les prend
				_timerCheckActionInterval_ms = (config.serveurAction && config.checkActionToDoInterval_ms) ? 10000 : 0;
				// The action-to-do timer stays off when the interval worked out above is 0.
				startTimerCheckActionToDo();

				programState = State.waitingBadge;

			}
			catch(Exception ex)
			{
				programState = State.error;
				MessageForm.Show(ex.Message);
			}	
		}

		/// <summary>
		/// Returns the port of the serial badge reader that uses the given COM number, so a relay
		/// on that same number shares it. Returns null when there is none.
		/// </summary>
		private SerialPort getBadgeReaderPort(byte porNum)
		{
			foreach (BadgeReader bdgReader in _badgeReaders)
			{
				if ( bdgReader is CommonBadgeReaderSerial)
				{
					if ( ((CommonBadgeReaderSerial)bdgReader).comNumber == porNum)
					{
						return ((CommonBadgeReaderSerial)bdgReader).getPort();
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Initialize all objects from configuration
		/// </summary>
		public virtual void initFromConfig()
		{
			// Builds every device from the shared config, and each device is optional. Failures of
			// the command device are shown, and counters that fail to start are only logged;
			// initialisation continues in both cases. Other exceptions reach start, which sets the
			// error state.
			_badgeReaders = config.getbadgeReaders();


			foreach (BadgeReader badgeReader in _badgeReaders)
			{
				badgeReader.OnBadge += new EventBadge(onNewBadge);
			}
            if (config.serialCommandCom > 0)
            {
                try
                {
                    _serialCommand = new SerialCommand(config.serialCommandCom);
                    _serialCommand.OnCommand += new SerialCommand.EventSerialCommand(_serialCommand_OnCommand);
                    _serialCommand.open();
                }
                catch (Exception ex)
                {
                    MessageForm.Show("Erreur de connexion au périphérique de commande : " + ex.Message);
                    QUAMERAConsoleCE.addLine("Erreur ouverture SerialCommand : " + ex.Message);
                }

            }


			// Relays 1 and 2 use GPIO on the isModelDalranor model. Otherwise they are serial
			// relays that share a badge reader's port when the reader uses the same COM number.
			if ( config.comNumberRelay != 0 )
			{
                if (MIVENIX.TouchPanelCongig.isModelDalranor())
                {
                    _commandRelay1 = new QUAMERA.CommandRelayGPIO(config.comNumberRelay, config.openRelayDelay_ms);
                }
				else
                { 
					SerialPort port = getBadgeReaderPort(config.comNumberRelay);
					if ( port != null )
					{
						_commandRelay1 = new QUAMERA.CommandRelaySerial(port, config.openRelayDelay_ms);
					}
					else
					{
						_commandRelay1 = new QUAMERA.CommandRelaySerial(config.comNumberRelay, config.openRelayDelay_ms);
					}
				}
            }

            if (config.comNumberRelay2 != 0)
            {
                if (MIVENIX.TouchPanelCongig.isModelDalranor())
                {
                    _commandRelay2 = new QUAMERA.CommandRelayGPIO(config.comNumberRelay2, config.openRelay2Delay_ms);
                }
                else
                {
					SerialPort port = getBadgeReaderPort(config.comNumberRelay2);
					if ( port != null )
					{
						_commandRelay2 = new QUAMERA.CommandRelaySerial(port, config.openRelay2Delay_ms);
					}
					else
					{
						_commandRelay2 = new QUAMERA.CommandRelaySerial(config.comNumberRelay2, config.openRelay2Delay_ms);
					}
                }
            }
            // Relays 3 and 4 exist only on the isModelDalranor model.
            if (config.comNumberRelay3 > 0 && MIVENIX.TouchPanelCongig.isModelDalranor())
            {
                _commandRelay3 = new QUAMERA.CommandRelayGPIO(config.comNumberRelay3, config.openRelay3Delay_ms);
            }

            if (config.comNumberRelay4 > 0 && MIVENIX.TouchPanelCongig.isModelDalranor())
            {
                _commandRelay4 = new QUAMERA.CommandRelayGPIO(config.comNumberRelay4, config.openRelay4Delay_ms);
            }
		
			// modeCompteur takes priority over a serial counter. A counter that fails to start is
			// kept and only logged.
			if (config.modeCompteur)
			{
				_compteur = new CompteurForm();
				if ( ! _compteur.start())
				{
					logError("Compteur : Erreur de connexion " + _compteur.ToString());
				}
			}
			else if (config.comNumberCompteur > 0)
			{
				_compteur = new MIVENIX.CompteurQUAMERASerial(config.comNumberCompteur);
				if ( ! _compteur.start())
				{
					logError("Compteur : Erreur de connexion " + _compteur.ToString());
				}
			}

			if ( MIVENIX.TouchPanelCongig.config.borneEnrollement)
			{
				KorrigoEnregistrementMain.create(this);
			}
			if ( config.afficheurCom  > 0)
			{
				afficheurAdd(config.afficheurCom);
			}
            // A COM printer takes priority over a printer chosen by name.
            if ( config.printerCom > 0)
            {
				PrinterTouchPanel.instance.printerAdd(config.printerCom);
            }
            else if (config.printerName != string.Empty)
            {
                PrinterTouchPanel.instance.printerAdd(config.printerName);
            }

            //printer : check printer statust async, if error block reader
            if (PrinterTouchPanel.instance.hasPrinter && QUAMERAPaperStatut.blockIfPaperKOCommon != 0)
            {
                // The paper status is watched asynchronously; paperStatutChange sets or clears
                // blocked_printpaperKO.
                PrinterTouchPanel.instance.paperStatutChange += new QUAMERA.paperStatutEventHandler(paperStatutChange);
                PrinterTouchPanel.instance.checkPaperStatutAsync();
            }


			if ( config.ckeckCountPassageInterval_ms >0 )
			{
				startTimerCkeckCountPassage();
			}

            // The service-info timer starts only for a reservation service with serviceResaClosed
            // set.
            if (config.serviceResaClosed != 0 && config.service == MIVENIX.Service.C_Reservation)
            {
                startTimerDisplayServiceInfos();
            }
            initInput();
        }
        
        /// <summary>
        /// Dispatches requests from the command device. Badge and individual requests keep the
        /// command number so their result is sent back. For openrelay, a relayNum of 0 opens relay
        /// 1 and any other value opens that numbered relay; its errors are ignored.
        /// </summary>
        private void _serialCommand_OnCommand(object sender, SerialCommand.SerialCommandEventArgs e)
        {
            switch (e.command)
            {
                case SerialCommand.Command.badge:
                    BadgeEventArgs badgeEvent = new BadgeEventArgs(e.badge);
                    badgeEvent.serialCommandNum = e.serialCommandNum;
                    onNewBadge(sender, badgeEvent);
                    break;
                case SerialCommand.Command.individu:
                    IndividuEventArgs indivEvent = new IndividuEventArgs(e.individu);
                    indivEvent.serialCommandNum = e.serialCommandNum;
                    doPassageIndividu(sender, indivEvent);
                    break;
                case SerialCommand.Command.forcerrefus:
                    forcerRefus();
                    break;
                case SerialCommand.Command.laisserpasser:
                    laisserPasser();
                    break;
                case SerialCommand.Command.openrelay:
                    try
                    {
                        if ( e.relayNum > 0 )
                        {
                            openRelay_Num(e.relayNum);
                        }
                        else
                        {
                            openRelay();
                        }
                    }
                    catch { }
                    break;
            }
        }
		/// <summary>
		/// Works like forcerRefus but sends the laisser-passer badge ident. It also skips the
		/// checks made in onNewBadge.
		/// </summary>
		private void laisserPasser()
		{
			CheckAccesInfos ca = null;
          
			string ident = "";
			int readerID = _readerID;
			try
			{
				ident = Badge.GetBadgeLaisserPasserOK();
				setState(State.checkingAccess);
				if ( EventOnCheckingAccess != null )
				{
					EventOnCheckingAccess(this,null);
				}
				Application.DoEvents();
				WaitCallback wCallback = new WaitCallback(checkAcces);
				ThreadPool.QueueUserWorkItem(wCallback, new SendCheckAccesInfo(ident, _readerID));
			}
			catch(AccesException ex)
			{
				logDebug("Erreur de controle d'acces : " + ex.Code.ToString());
				ca = new CheckAccesInfos(new SendCheckAccesInfo(ident,readerID));
				ca.codeRetour = ex.Code;
				treatCheckAccesResult(ca);
			}
			catch (Exception ex)
			{
				logDebug("Erreur de controle d'acces : " + ex.Message);
				ca = new CheckAccesInfos(new SendCheckAccesInfo(ident,readerID));
				ca.codeRetour = codeAcces.Erreur_inconnue;
				treatCheckAccesResult(ca);
			}
		}

		/// <summary>
		/// Subscribers are kept in _paperStatutChange. paperStatutChange calls them after updating
		/// the blocking flag.
		/// </summary>
		public event QUAMERA.paperStatutEventHandler paperStatutChangeEvent
		{
			add { _paperStatutChange += value; }
			remove { _paperStatutChange -= value; }
		}

		/// <summary>
		/// Any status other than a KO with the block action clears the flag and lets badges through
		/// again.
		/// </summary>
		void paperStatutChange(object sender, QUAMERA.QUAMERAPaperStatutEventArgs e)
		{
            if (e.statut.OK == QUAMERABool.boolfalse && e.statut.blockIfPaperKO == QUAMERAPaperStatut.PaperKOAction.block)
            {
                blocked_printpaperKO = true;
            }
            else
            {
                blocked_printpaperKO = false;
            }
			if ( this._paperStatutChange != null)
			{
				this._paperStatutChange(sender, e);
			}
		}

		/// <summary>
		/// Stops connection to server
		/// </summary>
		public void stop()
		{
			// Tells the server the client is quitting and ignores any error. It then closes
			// readers, the display and the printer and stops the three timers.
			try
			{
				if ( _clientAcces != null ) _clientAcces.sendQuit();
			}
			catch
			{
			}
			if (_badgeReaders != null)
			{
				foreach (BadgeReader badgeReader in _badgeReaders)
				{
					badgeReader.close();
				}
			}
			if ( _afficheur != null )
			{
				_afficheur.close();
			}
			if ( PrinterTouchPanel.instance.hasPrinter) PrinterTouchPanel.instance.stop();
			stopTimerCheckActionToDo();
			stopTimerCkeckCountPassage();
            stopTimerDisplayServiceInfos();
		}

        /// <summary>
        /// Only raises eventRestartAppli; the host application performs the restart.
        /// </summary>
        private void restartProgram(RestartAction restartAction)
        {
            if (this.eventRestartAppli != null)
            {
                this.eventRestartAppli(this, new RestartEventArgs(restartAction));
            }
        }


		/// <summary>
		/// A reader that fails to open is logged and reported to the server, and the remaining
		/// readers are still opened.
		/// </summary>
		private void openBadgeReaders()
		{
			if ( _badgeReaders != null )
			{
				foreach (BadgeReader badgeReader in _badgeReaders)
				{
					try
					{
						badgeReader.open();
					}
					catch
					{
						string msg = "Erreur à la connexion du lecteur de badge " ;
						logError(msg);
						sendMessageToServeur(msg);
					}
				}
			}
		}

		/// <summary>
		/// Needs a connected server and a client. It sets getConfigFromServeur without an event and
		/// restores the previous state at the end. The config is saved asynchronously when
		/// MAJFromServeur reports a change or the server requests it through DoMAJConfig. Errors
		/// are only logged in debug.
		/// </summary>
		private void checkConfigFromServeur()
		{
			if ( ! _serverConnected ) return;
			if ( clientAcces == null ) return;
            State prevState = programState;
			try
			{
                programState = TouchPanelClientObject.State.getConfigFromServeur ;
				// Set before the request, so setServerConnected does not call this method again
				// even when the request fails.
				_configFromServerChecked = true;
				TouchPanelCongig newConfig = (TouchPanelCongig) clientAcces.getConfig(config);
				if ( newConfig != null )
				{
					if ( this.config.MAJFromServeur(newConfig 
                        ) || newConfig.DoMAJConfig
                        
                        )
					{
						MIVENIX.TouchPanelCongig.config.saveToFileAsynch();
					}
				}
			}
			catch(QUAMERACommunicationException ex)
			{
				QUAMERAConsoleCE.addLineIfDebug1("Erreur checkConfigFromServeur : QUAMERACommunicationException : " + ex.Message );
			}
			catch(Exception ex)
			{
				QUAMERAConsoleCE.addLineIfDebug1("Erreur checkConfigFromServeur : " + ex.Message );
			}
            programState = prevState;
        }

        /// <summary>
        /// The timer is first created with a 10 s period. Later restarts through Change make it
        /// fire only once, after 10 s.
        /// </summary>
        private void startTimerDisplayServiceInfos()
        {
            if (this.config.serviceResaClosed == 0)
            {
                return;
            }
            if (_timerDisplayServiceInfos == null)
            {
                _timerDisplayServiceInfos = new Timer(new TimerCallback(_timerDisplayServiceInfos_elapsed), null, 10000, 10000);
            }
            else
            {
                _timerDisplayServiceInfos.Change(10000, Timeout.Infinite);
            }

        }
        private void stopTimerDisplayServiceInfos()
        {
            if (_timerDisplayServiceInfos != null)
            {
                _timerDisplayServiceInfos.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }
        /// <summary>
        /// When the current service changes while the panel is idle, raises the wait-badge display
        /// so the screen shows the new service.
        /// </summary>
        private void _timerDisplayServiceInfos_elapsed(object state)
        {
            if ( action_allowed() && serviceCurrent() != lastService)
            {
                lastService = serviceCurrent();
                doEventDisplayWaitBadge();
            }
        }
		/// <summary>
		/// Loads count of passages
		/// </summary>
		public void loadCountPassage()
		{
			// Synchronous fetch through the main or secours client. It is skipped when the server
			// is not connected outside secours mode.
			if ( clientAcces == null ) return;
            if (!_serverConnected && !isSecoursMode) return;
			CountPassage countP = clientAcces.getCountPassage(_readerID);
			displayCountPassage(countP);
		}
		
		
		/// <summary>
		/// Starts a thread to load count passage
		/// </summary>
		public void loadCountPassage_asynch(object state)
		{
			// Worker for the periodic count poll, using its own client. On error that client is
			// disposed and dropped, so the next run builds a new one. At the end it arms the
			// one-shot timer again, which keeps the poll going.
			try
			{
                if (!_serverConnected && !isSecoursMode) return;
                if (_clientCompteurAsynch == null)
				{
					_clientCompteurAsynch = connectNewClienttoServer();
				}
                
                CountPassage countP = _clientCompteurAsynch.getCountPassage(_readerID);
					
				if ( countP != null)
				{
					displayCountPassage(countP);
				}
			}
			catch (Exception ex)
			{
				logError("Erreur loadCountPassage : " + ex.Message);
				try
				{
					_clientCompteurAsynch.Dispose();
				}
				catch
				{
				}
				_clientCompteurAsynch = null;

			}
			
			if ( _timerCkeckCountPassage != null )
			{
				startTimerCkeckCountPassage();
			}
		}

		/// <summary>
		/// The counter shows countPassageOnCompteur when it is positive; otherwise it shows the
		/// reader or service count, depending on compteurLecteurSeul. Example: compteur 0, reader
		/// 12, service 40 and compteurLecteurSeul false shows 40. The event always receives the
		/// reader and service counts.
		/// </summary>
		private void displayCountPassage(CountPassage countP)
		{
			if ( _compteur != null )
			{
				if ( countP.countPassageOnCompteur > 0)
				{
					_compteur.displayCount(countP.countPassageOnCompteur);
				}
				else if (MIVENIX.TouchPanelCongig.config.compteurLecteurSeul)
				{
					_compteur.displayCount(countP.countPassageOnReader);
				}
				else
				{
					_compteur.displayCount(countP.countPassageOnService);
				}
			}
			
			if (this.EventDisplayCountPassages != null)
			{
				EventDisplayCountPassages(DisplayClass.countPassagesToString(countP.countPassageOnReader, countP.countPassageOnService));
			}
		}
		
		/// <summary>
		/// Queues the poll only while waiting for a badge and returns whether it did. When it
		/// returns false, the caller must arm the timer itself.
		/// </summary>
		public bool callLoadCompteurFromServeur_asynchrone()
		{
			if ( clientAcces == null ) return false;
            if (!_serverConnected && !isSecoursMode) return false;

            if (programState == State.waitingBadge)
			{
				callLoadCompteurFromServeur_asynchrone_private();
				return true;
			}
			else
			{
				return false;
			}
		}


		protected void callLoadCompteurFromServeur_asynchrone_private()
		{
			WaitCallback wCallback = new WaitCallback(loadCountPassage_asynch);
			ThreadPool.QueueUserWorkItem(wCallback);
		}


		private void startTimerCkeckCountPassage()
		{
			if ( config.ckeckCountPassageInterval_ms == 0 ) return;

			if ( _timerCkeckCountPassage == null )
			{
				_timerCkeckCountPassage = new Timer(new TimerCallback(timerCkeckCountPassage_elapsed),null,config.ckeckCountPassageInterval_ms,Timeout.Infinite);
			}
			else
			{
				_timerCkeckCountPassage.Change(config.ckeckCountPassageInterval_ms,Timeout.Infinite);
			}
		}
		private void stopTimerCkeckCountPassage()
		{
			if ( _timerCkeckCountPassage != null)
			{
				_timerCkeckCountPassage.Change(Timeout.Infinite,Timeout.Infinite);
			}
		}
		/// <summary>
		/// When the poll is queued, loadCountPassage_asynch arms the timer at its end; otherwise
		/// the timer is armed here, so either path schedules the next run.
		/// </summary>
		private void timerCkeckCountPassage_elapsed(object state)
		{
			if ( ! callLoadCompteurFromServeur_asynchrone() )
			{
				startTimerCkeckCountPassage();
			}
		}
		
	
		public bool loadMAJFromServeur()
		{
			return loadMAJ();
		}

		public bool loadFilesFromServeur()
		{
			return loadFiles();
		}

		/// <summary>
		/// Errors are logged, not thrown. Does nothing when there is no client.
		/// </summary>
		public void sendMessageToServeur( string msg)
		{
			if ( clientAcces != null )
			{
				try
				{
					clientAcces.sendMessageToServeur(msg);
				}
				catch
				{
					logError("Erreur sendMessageToServeur");
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Two public entry points: one by badge, passing userID 0, and one by user id, passing a
		/// null badge.
		/// </summary>
		public void  checkAccesBadgeOublie(string badge, string pass, bool isTicketBadge )
		{
			checkAccesBadgeOublie(badge,pass,0,isTicketBadge);
		}

		public void checkAccesBadgeOublieIndividu(int userID, string pass, bool isTicketBadge)
		{
			checkAccesBadgeOublie(null,pass,userID, isTicketBadge);
		}
		/// <summary>
		/// Sends the password and ticket flag with the request to checkAcces. The state is not set
		/// to checkingAccess here; only the UI event is raised. checkAcces still puts the state
		/// back to waitingBadge.
		/// </summary>
		private void checkAccesBadgeOublie(string badge, string pass, int userID, bool isTicketBadge)
		{
            try
            {
                logDebug("Passage badge oublié badge : " + badge);
                if (EventOnCheckingAccess != null)
                {
                    EventOnCheckingAccess(this, null);
                }
                Application.DoEvents();
                lastBadgeIsForcerRefus = false;
                WaitCallback wCallback = new WaitCallback(checkAcces);
                SendCheckAccesInfo caInfos;
                if (userID != 0)
                {
                    caInfos = new SendCheckAccesInfo(userID, _readerID, false);
                }
                else
                {
                    caInfos = new SendCheckAccesInfo(badge, _readerID);
                }
                caInfos.badgeOubliPass = pass;
                caInfos.ticketBadge = isTicketBadge;
                ThreadPool.QueueUserWorkItem(wCallback, caInfos);
               
            }
            catch (Exception ex)
            {
                logError("Erreur inconnnue " + ex.Message);
            }
		}
	
		#region "dispose"
		/// <summary>
		/// Calls stop and ignores any error it raises.
		/// </summary>
		public virtual void Dispose()
		{
			try
			{
				stop();
			}
			catch
			{
			}
		}
		#endregion
		
		/// <summary>
		/// Keeps the server link alive with a single one-shot timer. Whether it runs depends on the
		/// mode (secours, connected or not connected), each with its own config flag. The trying
		/// flag prevents two connection attempts from overlapping.
		/// </summary>
		public class ConnectToServer 
		{
			public bool onceConnected;
			/// <summary>
			/// Delay between connection attempts.
			/// </summary>
			const int _interval_ms = 10000;
			/// <summary>
			/// Static, so every ConnectToServer instance shares this lock.
			/// </summary>
			static object _tryingLock = new object();
			bool _trying;
			
			public ConnectToServer(TouchPanelClientObject v_TC)
			{
				_touchPanelClient = v_TC;
			}



			/// <summary>
			/// Returns at once when an attempt is already running. With no client it builds one;
			/// otherwise it tests the existing link. Both paths report through setServerConnected.
			/// </summary>
			public void connect()
			{
				if ( trying) return;
				trying = true;
				if ( _touchPanelClient._clientAcces == null)
				{
					_touchPanelClient.connectToServer();
				}
				else
				{
					_touchPanelClient.checkServeurConnected();	
				}
				trying = false;
			}

			bool trying
			{
				get
				{
					return _trying;
				}
				set
				{
					lock( _tryingLock)
					{
						_trying = value;
					}
				}
			}
			TouchPanelClientObject _touchPanelClient;
			
			Timer _timer;
			
			/// <summary>
			/// Timer callback. While an attempt is running, it waits one more interval. When
			/// connected and the connected-mode flag is off, it drops the timer. Otherwise it stops
			/// the timer, tries to connect, and lets
			/// setTimerActive_ifConnected_or_SecoursModeChange arm it again for the resulting mode.
			/// </summary>
			private void timer_timer(object state)
			{
				if ( trying )
				{
					if ( _timer != null)
					{
						_timer.Change(_interval_ms,Timeout.Infinite);
					}
					else
					{
						_timer = new Timer(new TimerCallback(timer_timer),null,_interval_ms,Timeout.Infinite);
					}
				}
				else	if ( _touchPanelClient.serverConnected && !_activeTimerIfConnected)
                {
                    _timer.Dispose();
                    _timer = null;
                }
				else
				{
					if ( _timer != null)
					{
						_timer.Change(Timeout.Infinite,Timeout.Infinite);
					}
					connect();
					setTimerActive_ifConnected_or_SecoursModeChange();
				}
			}
			
			/// <summary>
			/// true arms the timer for one shot after 10 s. false stops it and drops the reference,
			/// so the next arm creates a new timer.
			/// </summary>
			private void activeTimer(bool val)
			{
				if ( val )
				{
					if ( _timer == null)
					{
						_timer = new Timer(new TimerCallback(timer_timer),null,_interval_ms,Timeout.Infinite);
					}
					else
					{
						_timer.Change(_interval_ms,Timeout.Infinite);
					}
				
				}
				else if ( _timer != null)
				{
					_timer.Change(Timeout.Infinite,Timeout.Infinite);
					_timer = null;
				}
				
			}
			private bool _activeTimerIfConnected
			{
				get
				{
					return MIVENIX.TouchPanelCongig.config.activeTimerCheckConnexionIfConnected;
				}
			}
			private bool _activeTimerIfNotConnected
			{
				get
				{
					return MIVENIX.TouchPanelCongig.config.activeTimerCheckConnexionIfNotConnected;
				}
			}
			private bool _activeTimerIfSecoursMode
			{
				get
				{
					return MIVENIX.TouchPanelCongig.config.activeTimerCheckConnexionIfSecoursMode;
				}
			}

			/// <summary>
			/// Called when the connection state or the secours mode changes. Example: outside
			/// secours mode, connected, with activeTimerCheckConnexionIfConnected false, the timer
			/// stops.
			/// </summary>
			public void setTimerActive_ifConnected_or_SecoursModeChange()
			{
				if ( _touchPanelClient.isSecoursMode)
				{
					activeTimer(_activeTimerIfSecoursMode);
				}
				else if ( _touchPanelClient.serverConnected)
				{
					activeTimer(_activeTimerIfConnected);
				}
				else
				{
					activeTimer(_activeTimerIfNotConnected);
				}
			}


			


		}
		
		#region "gestion input"
        /// <summary>
        /// Read from the config on every access, so a change to config.secoursMode affects the next
        /// clientAcces call. setSecoursMode updates the client and the timer to match.
        /// </summary>
        private bool isSecoursMode
        {
            get
            {
                return MIVENIX.TouchPanelCongig.config.secoursMode;
            }
        }

        public Secours secours
        {
            get
            {
                return _secours;
            }
        }
        /// <summary>
        /// Possible values of programState. action_allowed treats only waitingBadge and
        /// DisplayInfos as idle. onNewBadge also accepts badges in checkActionTodo, checkConnexion
        /// and inPhotocopie, and drops every badge in blocked.
        /// </summary>
        public enum State:int
		{ 
			/// <summary>
			/// waits for new badge
			/// </summary>
			waitingBadge = 0,
			/// <summary>
			/// a failure has occured
			/// </summary>
			error = 1, 

			/// <summary>
			/// wait process for getting clothing
			/// </summary>
			clothing = 2,

			/// <summary>
			/// wait for check acces result
			/// </summary>
			checkingAccess = 3,
			manualAccess =4,
			config =5,
			DisplayInfos =6,
			loadIndividus =7,
			loadPhotos =8,
			loadMAJ = 9,
			checkActionTodo = 10,
			getConfigFromServeur = 11,
			/// <summary>
			/// Set by start. loadListIndividusSynch keeps it unchanged while the program is
			/// starting.
			/// </summary>
			starting = 12,
			checkConnexion = 13,
			inPhotocopie = 14,
			waitUserReponse = 15,
			inPreEncaissement = 16,
            blocked = 17
		};
		#endregion

        #region "secoursMode"
        /// <summary>
        /// Builds the secours client only once. An existing Secours object is reused so its data is
        /// kept, and it receives the current individual list.
        /// </summary>
        private void createClientSecours()
        {
            if ( _clientSecours != null )
            {
                return;
            }
            ClientSecours clientSecours ;
            if ( _secours != null)
            {
                clientSecours = new ClientSecours(_secours);
            }
            else
            {
                clientSecours = new ClientSecours();
            }
            _secours = clientSecours.secours;
            _secours.listIndividus = this.listIndividus ;
            _clientSecours = new ClientAcces(clientSecours);
        }

        /// <summary>
        /// Call this after changing the secours mode. It creates the secours client when entering
        /// that mode and re-evaluates the reconnect timer.
        /// </summary>
        public void setSecoursMode()
        {
            if ( isSecoursMode ) 
			{
				createClientSecours();
			}
            if (this._connectToServer != null)
			{
				_connectToServer.setTimerActive_ifConnected_or_SecoursModeChange();
			}
        }

        /// <summary>
        /// Worker for the reservation flow. It syncs the server clock and shows the refusal text
        /// for any code other than Passage_Autorise. Otherwise it marks the server connected
        /// (outside secours mode) and opens the reservation form. It always ends in waitingBadge.
        /// </summary>
        private void getIndividuResaInfos(object input)
        {
            IndividuResaInfos resaInfos = null;
            

            try
            {
                if (clientAcces == null)
                {
                    connectToServer();
                    if (clientAcces == null)
                    {
                        throw (new QUAMERACommunicationException("Le serveur ne répond pas"));
                    }
                }



                SendCheckAccesInfo caInfos = (SendCheckAccesInfo)input;

                resaInfos = (IndividuResaInfos)clientAcces.getIndividuResaInfos(caInfos);
                if (!QUAMERADateTime.isNull(resaInfos.dateheureServeur))
                {
                    MIVENIX.ServeurDateTime.set_ifDifferent(resaInfos.dateheureServeur);
                }

                if (resaInfos.codeRetour != codeAcces.Passage_Autorise)
                {
                    displayError(codeAccesStr.toString(resaInfos.codeRetour));
                }
                else
                {
                    if (!MIVENIX.TouchPanelCongig.config.secoursMode)
                    {
                        setServerConnected(true);
                    }
                    try
                    {
                        openResaForm(resaInfos);

                    }
                    catch (Exception ex)
                    {
                        displayError("Erreur de contrôle d'accés : " + ex.Message);
                    }


                }

            }
            catch (Exception ex)
            {
                displayError(ex.Message);
                logError("Erreur getResaInfos : " + ex.Message);
            }

            setState(State.waitingBadge);

        }

        /// <summary>
        /// Modal form. After it closes, the panel returns to waitingBadge and the wait display is
        /// raised.
        /// </summary>
        private void openResaForm(IndividuResaInfos resaInfos)
        {
            using (ResaForm resaForm = new ResaForm(this))
            {
                resaForm.setIndividus(resaInfos);
                resaForm.ShowDialog();
				setState(State.waitingBadge);
				doEventDisplayWaitBadge();
            }

        }
        /// <summary>
        /// Sauve la réservation et retourne toujours le résultat
        /// </summary>
        public IndividuResaInfos saveIndividuResa(object v_resaInfos)
        {
            // Synchronous save. Throws a communication exception when no client can be built, and
            // returns what the server sends back.
            IndividuResaInfos ret =  (IndividuResaInfos)v_resaInfos;
            if (clientAcces == null)
            {
                connectToServer();
                if (clientAcces == null)
                {
                    throw (new QUAMERACommunicationException("Le serveur ne répond pas"));
                }
            }

			ret = (IndividuResaInfos)clientAcces.saveIndividuResa(ret);

            return ret;
        }

		
        /// <summary>
        /// With isManual, ident is a user id and is parsed with int.Parse, which throws on anything
        /// that is not a number. A client badge number marks the request as not a full badge
        /// number. The request goes through the common launcher with the reservation worker.
        /// </summary>
        public virtual void callGetResaInfosAsynchrone(string ident, int v_readerID, bool isManual, bool isBadgeNumClient, string badgeOubliPass)
        {
            WaitCallback wCallback = new WaitCallback(getIndividuResaInfos);
		    SendCheckAccesInfo sendcaInfos = null;
			if ( isManual )
			{
				sendcaInfos = new SendCheckAccesInfo(int.Parse(ident), v_readerID, isManual, false);
			}
			else
			{
				sendcaInfos = new SendCheckAccesInfo(ident, v_readerID);
			}
			if ( isBadgeNumClient )
			{
				sendcaInfos.isFullBadgeNum = false;	
			}
            sendcaInfos.badgeOubliPass = badgeOubliPass;           
            callCheckAccesAsynchrone(sendcaInfos, wCallback);
        }
        public virtual void callGetResaInfosAsynchrone(int userID, int v_readerID, bool isManual, string badgeOubliPass)
        {
            WaitCallback wCallback = new WaitCallback(getIndividuResaInfos);
            SendCheckAccesInfo sendcaInfos = null;
            sendcaInfos = new SendCheckAccesInfo( userID, v_readerID, isManual);             
            sendcaInfos.badgeOubliPass = badgeOubliPass;           
            callCheckAccesAsynchrone(sendcaInfos, wCallback);
        }


        //routine liée à l'entrée de lecteur 
        private void initInput()
        {
            // Inputs exist only on the isModelDalranor model, and an input number of 0 means none.
            // Reader inputs go to _IOInput_stateChange and relay inputs go to
            // _IOInputRelay_stateChange.
            if (!MIVENIX.TouchPanelCongig.isModelDalranor())
            {
                return;
            }
            if (MIVENIX.TouchPanelCongig.config.inputLecteur1 > 0)
            {
                _IOInput1 = new IOInput(MIVENIX.TouchPanelCongig.config.inputLecteur1);
                _IOInput1.stateChange += new IOInput.StateEventHandler(_IOInput_stateChange);
            }
            if (MIVENIX.TouchPanelCongig.config.inputLecteur2 > 0)
            {
                _IOInput2 = new IOInput(MIVENIX.TouchPanelCongig.config.inputLecteur2);
                _IOInput2.stateChange += new IOInput.StateEventHandler(_IOInput_stateChange);
            }
            if (MIVENIX.TouchPanelCongig.config.inputRelay1 > 0)
            {
                _IOInputRelay1 = new IOInput(MIVENIX.TouchPanelCongig.config.inputRelay1);
                _IOInputRelay1.stateChange += new IOInput.StateEventHandler(_IOInputRelay_stateChange);
            }
            if (MIVENIX.TouchPanelCongig.config.inputRelay2 > 0)
            {
                _IOInputRelay2 = new IOInput(MIVENIX.TouchPanelCongig.config.inputRelay2);
                _IOInputRelay2.stateChange += new IOInput.StateEventHandler(_IOInputRelay_stateChange);
            }
        }
        /// <summary>
        /// Returns the relay for a reader id: the first relay, checked from 1 to 4, whose
        /// configured reader id matches. If none matches, it returns relay 1 when that exists, else
        /// relay 2, which may be null. Passing an int selects this overload, not the one by relay
        /// number.
        /// </summary>
        private CommandRelayInterface getRelay(int lecteurID)
        {
            if (MIVENIX.TouchPanelCongig.config.relay1_lecteurID == lecteurID)
            {
                return _commandRelay1;
            }
            if (MIVENIX.TouchPanelCongig.config.relay2_lecteurID == lecteurID)
            {
                return _commandRelay2;
            }
            if (MIVENIX.TouchPanelCongig.config.relay3_lecteurID == lecteurID)
            {
                return _commandRelay3;
            }
            if (MIVENIX.TouchPanelCongig.config.relay4_lecteurID == lecteurID)
            {
                return _commandRelay4;
            }
            if (_commandRelay1 != null)
            {
                return _commandRelay1;
            }
            return _commandRelay2;
        }
        /// <summary>
        /// A reader input opens that reader's relay when the input reaches the triggering level: 1
        /// when inputEmpecheAccesOnHigh is set, 0 when it is not. The time must also fall inside
        /// heuresLecteurOpenOnInput for that reader; otherwise doEventAccesLibreKO is raised.
        /// Without that timetable nothing happens. Errors are logged.
        /// </summary>
        void _IOInput_stateChange(object sender, uint state) 
        {
            try
            {
                if (MIVENIX.TouchPanelCongig.config.heuresLecteurOpenOnInput == null)
                {
                    return;
                }
                int readerID = 0;
                CommandRelayInterface commandRelay = null;
                if (sender == _IOInput1)
                {
                    readerID = MIVENIX.TouchPanelCongig.config.reader1ID ;
                }
                else if (sender == _IOInput2)
                {
                    readerID = MIVENIX.TouchPanelCongig.config.reader2ID;
                }

                commandRelay = getRelay(readerID);
                if ((state == 1 && MIVENIX.TouchPanelCongig.config.inputEmpecheAccesOnHigh)
                    || (state == 0 && ! MIVENIX.TouchPanelCongig.config.inputEmpecheAccesOnHigh))
                {
                    if (commandRelay != null && readerID != 0)
                    {
                        if (MIVENIX.TouchPanelCongig.config.heuresLecteurOpenOnInput.jourHeureOpenOnLecteur(MIVENIX.ServeurDateTime.getDateTime(), readerID))
                        {
                            commandRelay.openRelay();
                            doEventOpenRelay();
                        }
                        else
                        {
                            doEventAccesLibreKO();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                QUAMERAConsoleCE.addLine("Erreur _IOInput_stateChange : " + ex.Message);
            }
        }
        /// <summary>
        /// A relay input opens relay 1 or 2 directly, with no timetable, when its level equals
        /// inputEtatRelay. The delay is the input's own delay, else the relay's delay, else 1000
        /// ms. Example: with openRelayDelayInput1_ms 0 and openRelayDelay_ms 3000, relay 1's
        /// openRelay receives 3000.
        /// </summary>
        void _IOInputRelay_stateChange(object sender, uint state)
        {
            try
            {
                CommandRelayInterface commandRelay = null;
                int openDelay_ms = 0;
                if (sender == _IOInputRelay1)
                {
                    commandRelay = this._commandRelay1;
                    if ( MIVENIX.TouchPanelCongig.config.openRelayDelayInput1_ms > 0 )
                    {
                        openDelay_ms = MIVENIX.TouchPanelCongig.config.openRelayDelayInput1_ms;
                    }
                    else if ( MIVENIX.TouchPanelCongig.config.openRelayDelay_ms > 0 )
                    {
                        openDelay_ms = MIVENIX.TouchPanelCongig.config.openRelayDelay_ms;
                    }
                    else
                    {
                        openDelay_ms = 1000;
                    }
                }
                else if (sender == _IOInputRelay2)
                {
                    commandRelay = this._commandRelay2;
                    if (MIVENIX.TouchPanelCongig.config.openRelayDelayInput2_ms > 0)
                    {
                        openDelay_ms = MIVENIX.TouchPanelCongig.config.openRelayDelayInput2_ms;
                    }
                    else if ( MIVENIX.TouchPanelCongig.config.openRelay2Delay_ms > 0 )
                    {
                        openDelay_ms = MIVENIX.TouchPanelCongig.config.openRelay2Delay_ms;
                    }
                    else
                    {
                        openDelay_ms = 1000;
                    }
                }

                if ((state == 1 && MIVENIX.TouchPanelCongig.config.inputEtatRelay == 1)
                    || (state == 0 && MIVENIX.TouchPanelCongig.config.inputEtatRelay == 0))
                {
                    if (commandRelay != null)
                    {
                        commandRelay.openRelay(openDelay_ms);
                        doEventOpenRelay();
                    }
                }
            }
            catch (Exception ex)
            {
                QUAMERAConsoleCE.addLine("Erreur _IOInputRelay_stateChange : " + ex.Message);
            }
        }
		#endregion
        
		#region "relay"
        /// <summary>
        /// Works on relay 1 only, and does nothing when it is missing.
        /// </summary>
        public void openRelay()
        {
            if (_commandRelay1 != null)
            {
                _commandRelay1.openRelay();
            }
        }

		/// <summary>
		/// Opens numbered relay 1 to 4 through the cache. Numbers out of range and missing relays
		/// are ignored.
		/// </summary>
		public void openRelay(int v_delayMs, byte relayNum)
		{
		    if (getRelay(relayNum) != null)
            {
                getRelay(relayNum).openRelay(v_delayMs);
            }
        }
		
        public void openRelay_Num(byte relayNum)
        {
            if (getRelay(relayNum) != null)
            {
                getRelay(relayNum).openRelay();
            }
        }

		public void openRelay(int v_delayMs)
		{
			if ( _commandRelay1 != null )
			{
				_commandRelay1.openRelay(v_delayMs);
			}
		}

		public void closeRelay()
		{
			if ( _commandRelay1 != null )
			{
				_commandRelay1.closeRelay();
			}

		}

        /// <summary>
        /// Applies to every relay in the cache and skips the null slots.
        /// </summary>
        public void activeRelays(bool activate)
        {
            foreach (CommandRelayInterface commandRelay in getRelays())
            {
                if ( commandRelay != null)
                {
                    commandRelay.active(activate);
                }
            }
        }

		/// <summary>
		/// Each relay is activated just for the call and deactivated again afterwards.
		/// </summary>
		public void openRelaysForce()
		{
			foreach (CommandRelayInterface commandRelay in getRelays())
			{
                if ( commandRelay != null)
                {
				    commandRelay.active(true);
				    commandRelay.openRelay(-1);
				    commandRelay.active(false);
                }
			}
			
			
		}

		public void closeRelayForce()
		{
            foreach (CommandRelayInterface commandRelay in getRelays())
            {
                if ( commandRelay != null)
                {
				    commandRelay.active(true);
				    commandRelay.closeRelay();
				    commandRelay.active(false);
                }
            }
		}
		#endregion

		#region "Compteur"
		public void test_compteurSend(int value)
		{
			if ( _compteur != null )
			{
				_compteur.displayCount(value);

			}
		}
		#endregion

		#region "Afficheur"
		/// <summary>
		/// Shows the permanent waiting text at once. On an initialisation error, the full message
		/// is shown only when running from the IDE.
		/// </summary>
		public void afficheurAdd(int comNum)
		{
			try
			{
				_afficheur = new AfficheurPos(comNum);
				_afficheur.permanentMessageL1 = "Passer votre badge";
				_afficheur.permanentMessageL2 = "";
				_afficheur.displayWaitMessage();				
			}
			catch (Exception ex)
			{
				if (QUAMERADebug.executionFromEDI)
				{
					MessageForm.Show(ex.Message);
				}
				else
				{
					MessageForm.Show("Erreur d'initialisation de l'afficheur");
				}
			}
		}
		#endregion

		#region "passage individu"

		internal int checkPass(string badge,string pass)
		{
			return clientAcces.checkPass(badge,pass);
		}
		#endregion

		#region "suppression resa"
		/// <summary>
		/// Deletes the individual's next reservation, using this panel's reader id.
		/// </summary>
		internal ResaDeletedInfos deleteNextResa(int userID)
		{
			ResaDeletedInfos ret = clientAcces.deleteNextResa(userID,this._readerID);
            return ret;
		}
		#endregion

        #region "soldes"
        public event MIVENIX.SoldesIndivInfosEventHandler eventSoldesIndiv;

        /// <summary>
        /// Consultation path: marks the panel busy like enrollment does, then a worker fetches the
        /// balances.
        /// </summary>
        protected void callDisplayIndivInfosAsynchrone(MIVENIX.SendCheckAccesInfo caInfos)
        {
            setState(State.checkingAccess);
            doEventCheckingAcces();
            Application.DoEvents();
            WaitCallback wCallback = new WaitCallback(getIndivInfos);
            ThreadPool.QueueUserWorkItem(wCallback, caInfos);
        }

        /// <summary>
        /// Balance worker. A photo check runs only for a real individual (ID not 0) with a photo,
        /// and its errors are only logged. Every outcome ends in waitingBadge, and communication
        /// errors also mark the server down.
        /// </summary>
        private void getIndivInfos(object input)
        {
            MIVENIX.IndivInfoSolde soldesIndiv = null;
            try
            {
                if (clientAcces == null)
                {
                    connectToServer();
                    if (clientAcces == null)
                    {
                        throw (new QUAMERACommunicationException("Le serveur ne répond pas"));
                    }
                }

                SendCheckAccesInfo caInfos = (SendCheckAccesInfo)input;

                soldesIndiv = clientAcces.getIndivInfoSolde(caInfos);
                if (!MIVENIX.TouchPanelCongig.config.secoursMode)
                {
                    setServerConnected(true);
                }
                try
                {
                    if (soldesIndiv.ID != 0 && soldesIndiv.havePhoto())
                    {
                        this.checkPhoto(soldesIndiv);
                    }
                }
                catch (Exception ex)
                {
                    logError("Erreur photo : " + ex.Message);
                }
            }
            catch (QUAMERACommunicationException ex)
            {
                setServerConnected(false);
                logError(ex.Message);
                displayError("Serveur non connecté");
            }
            catch (Exception ex)
            {
                logError("Erreur  : " + ex.Message);
                displayError("Erreur  : " + ex.Message);
            }

            try
            {
                if (soldesIndiv != null)
                {
                    displayIndivInfos(soldesIndiv);
                    setState(State.waitingBadge);
                }
                else
                {
                    setState(State.waitingBadge);
                }
            }
            catch (Exception ex)
            {
                displayMessage("Erreur  : " + ex.Message);
                setState(State.waitingBadge);
            }

        }

        /// <summary>
        /// Resets the refusal clock as an access result does, then raises eventSoldesIndiv.
        /// </summary>
        protected virtual void displayIndivInfos(MIVENIX.IndivInfoSolde soldesIndiv)
        {
            if (soldesIndiv != null)
            {
                QUAMERAConsoleCE.addLineIfDebug2("soldesIndiv : " + soldesIndiv.ToString());
                resetlastRefus();

                if (eventSoldesIndiv != null)
                {
                    eventSoldesIndiv(this, new SoldesIndivInfosArgs(soldesIndiv));
                }
            }
        }




        #endregion
        



		#region "événements"
		protected void doEventDisplayWaitBadge()
		{
			if ( EventDisplayWaitbadge == null) return;
			EventDisplayWaitbadge(this, null);
		}		

		protected void doEventCheckingAcces()
		{
			if ( EventOnCheckingAccess != null )
			{
				EventOnCheckingAccess(this,null);
			}
		}
		/// <summary>
		/// doEventOpenRelay passes null arguments, while doEventAccesLibreKO passes an EventArgs
		/// instance on the same event. Handlers can tell the two apart by checking whether e is
		/// null.
		/// </summary>
		protected void doEventOpenRelay()
		{
			if ( eventOpenRelay == null) return;
			eventOpenRelay(this, null);			
		}


        protected void doEventAccesLibreKO()
        {
            if (eventOpenRelay == null) return;
            eventOpenRelay(this, new EventArgs());
        }

        /// <summary>
        /// Sends a badge injected by the UI through the same path as a reader, using this panel's
        /// reader id.
        /// </summary>
        public void DoOnNewBadge(string v_badge, bool isBadgeNumClient)
        {
            onNewBadge(this, new BadgeEventArgs(v_badge, _readerID, isBadgeNumClient));
        }

		#endregion



    }
}
