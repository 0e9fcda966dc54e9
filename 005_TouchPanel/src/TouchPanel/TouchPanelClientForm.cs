/*
 * Controller events are wrapped in a DisplayClass and posted to the window thread, where
 * displayDisplayClass updates the labels, shows or hides the stop button and arms a one-shot
 * timer. When that timer fires, the screen goes back to waiting for a badge, or shows "Accès
 * fermé" while the controller is blocked. At startup the form shows the connecting screen, starts
 * the controller on the window thread and can load the list of individuals before showing the wait
 * screen. The configuration and manual-entry dialogs run modally on the window thread. Keystrokes
 * from the badge reader are buffered until an end character and then sent to the controller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIVENIX;
using QUAMERA;

namespace TouchPanel
{
    /// <summary>
    /// Fenêtre principale du terminal : affiche ce que donne DisplayClass (attente du badge, résultat du contrôle d'accès,
    /// photo, compteurs), l'état de la connexion au serveur et les boutons demandés par la configuration.
    /// Les fenêtres plein écran secondaires (CompteurForm, KorrigoEnregistrementMain)
    /// lui transmettent leurs touches : un lecteur de badge "clavier" tape [car. de début] badge car. de fin.
    /// Les événements du TouchPanelClientObject arrivent d'autres threads : ils sont repassés au thread de la fenêtre (BeginInvoke).
    /// </summary>
    public class TouchPanelClientForm : Form
    {
        /// <summary>
        /// Static reference set by the constructor, so it points to the most recently constructed
        /// form.
        /// </summary>
        public static TouchPanelClientForm mainForm;
        /// <summary>
        /// Evaluated once, when the type is initialised; it is true only on the Windows CE
        /// platform.
        /// </summary>
        public static bool isWindowsCE = Environment.OSVersion.Platform == PlatformID.WinCE;

        /// <summary>
        /// Signature that lets BeginInvoke pass a DisplayClass to displayDisplayClass on the window
        /// thread.
        /// </summary>
        private delegate void DisplayDelegate(DisplayClass d);

        /// <summary>
        /// Stays null unless the controller is a TouchPanelClientBornePreEncaissement, which is why
        /// tc_eventSoldesIndiv checks it before use.
        /// </summary>
        private TouchPanelClientObject _touchPanelClientObject;
        private PreEncaissementControl _preEncaissementControl;
        /// <summary>
        /// Characters typed by the keyboard badge reader since the last start or end character; it
        /// is cleared by Escape, the start character and the end character.
        /// </summary>
        private string _badgeClavier = "";
        /// <summary>
        /// Only consulted when a start character is configured; until that character arrives, typed
        /// characters are ignored.
        /// </summary>
        private bool _badgeClavierCommence;

        private DisplayLabels _labels;
        private Label labelServeur;
        private FlowLayoutPanel panelBoutons;
        private Button buttonConfig;
        private Button buttonForcerRefus;
        private Button buttonBadgeOublie;
        private Button buttonOpenRelay;
        private Button buttonStop;
        private Button buttonClose;
        /// <summary>
        /// Single one-shot timer shared by all displays; every call to displayDisplayClass stops it
        /// first and may restart it with a new interval.
        /// </summary>
        private Timer timerRetourAttente;

        public TouchPanelClientForm(TouchPanelClientObject v_touchPanelClientObject)
        {
            // Must run before the visibility settings below, which dereference the buttons it
            // creates.
            InitializeComponent();
            _touchPanelClientObject = v_touchPanelClientObject;
            mainForm = this;

            TouchPanelClientObject tc = _touchPanelClientObject;
            // These handlers may run on other threads, so each one only posts work to the window
            // thread.
            tc.EventOnCheckAccesResult += new CheckAccesResultEventHandler(tc_EventOnCheckAccesResult);
            tc.EventDisplayMessage += new EventMessage(tc_EventDisplayMessage);
            tc.EventDisplayError += new EventMessage(tc_EventDisplayError);
            tc.EventDisplayWaitbadge += new EventHandler(tc_EventDisplayWaitbadge);
            tc.EventOnProgramState += new EventHandler(tc_EventOnProgramState);
            tc.eventServerConnected += new EventBool(tc_eventServerConnected);
            tc.EventDisplayCountPassages += new EventMessage(tc_EventDisplayCountPassages);
            tc.eventOpenConfigForm += new EventHandler(tc_eventOpenConfigForm);
            tc.eventOpenManualForm += new EventHandler(tc_eventOpenManualForm);
            tc.eventRestartAppli += new RestartEventHandler(tc_eventRestartAppli);
            tc.eventSoldesIndiv += new SoldesIndivInfosEventHandler(tc_eventSoldesIndiv);
            tc.paperStatutChangeEvent += new paperStatutEventHandler(tc_paperStatutChangeEvent);
            if (tc is TouchPanelClientObjectPhotocop)
            {
                ((TouchPanelClientObjectPhotocop)tc).eventPhotocopie += new PhotocopieEventHandler(tc_eventPhotocopie);
            }
            // Pre-payment terminals also return to the wait screen at the end of an individual and
            // get an extra control docked at the bottom.
            if (tc is TouchPanelClientBornePreEncaissement)
            {
                ((TouchPanelClientBornePreEncaissement)tc).eventEndIndiv += new EventHandler(tc_EventDisplayWaitbadge);
                _preEncaissementControl = new PreEncaissementControl((TouchPanelClientBornePreEncaissement)tc);
                _preEncaissementControl.Dock = DockStyle.Bottom;
                this.Controls.Add(_preEncaissementControl);
            }

            // The stop button is not set here; its visibility follows each display's
            // showStopButton.
            TouchPanelCongig config = TouchPanelCongig.config;
            buttonConfig.Visible = config.buttonConfig;
            buttonForcerRefus.Visible = config.buttonForcerRefus;
            buttonBadgeOublie.Visible = config.badgeOublie;
            buttonOpenRelay.Visible = config.buttonOpenRelay;
            buttonClose.Visible = config.buttonClose_show;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this._labels = new DisplayLabels(this);

            this.panelBoutons = new FlowLayoutPanel();
            this.panelBoutons.Dock = DockStyle.Bottom;
            this.panelBoutons.Height = 50;
            this.buttonConfig = addButton("Configuration", new EventHandler(this.buttonConfig_Click));
            this.buttonForcerRefus = addButton("Forcer refus", new EventHandler(this.buttonForcerRefus_Click));
            this.buttonBadgeOublie = addButton("Badge oublié", new EventHandler(this.buttonBadgeOublie_Click));
            this.buttonOpenRelay = addButton("Ouvrir", new EventHandler(this.buttonOpenRelay_Click));
            this.buttonStop = addButton("STOP", new EventHandler(this.buttonStop_Click));
            this.buttonStop.Visible = false;
            this.buttonClose = addButton("Fermer", new EventHandler(this.buttonClose_Click));
            this.Controls.Add(this.panelBoutons);

            this.labelServeur = new Label();
            this.labelServeur.Dock = DockStyle.Bottom;
            this.labelServeur.Height = 24;
            this.labelServeur.Font = new Font("Tahoma", 10F, FontStyle.Regular);
            this.labelServeur.TextAlign = ContentAlignment.MiddleLeft;
            this.Controls.Add(this.labelServeur);

            this.timerRetourAttente = new Timer();
            this.timerRetourAttente.Tick += new EventHandler(this.timerRetourAttente_Tick);

            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 480);
            this.KeyPreview = true;
            this.Text = "TouchPanel";
            this.KeyDown += new KeyEventHandler(this.TouchPanelClientForm_KeyDown);
            this.KeyPress += new KeyPressEventHandler(this.TouchPanelClientForm_KeyPress);
            this.Shown += new EventHandler(this.TouchPanelClientForm_Shown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Buttons are appended to panelBoutons in call order, which fixes their order in the flow
        /// panel; TabStop false keeps them out of Tab navigation.
        /// </summary>
        private Button addButton(string texte, EventHandler click)
        {
            Button button = new Button();
            button.Text = texte;
            button.Size = new Size(120, 40);
            button.TabStop = false;
            button.Click += click;
            this.panelBoutons.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// démarre le contrôleur sur le thread de la fenêtre (il ouvre ses propres fenêtres : compteur, enrôlement)
        /// </summary>
        private void TouchPanelClientForm_Shown(object sender, EventArgs e)
        {
            // Called directly because Shown already runs on the window thread.
            displayDisplayClass(DisplayClass.DisplayTryConnect());
            // Lets the connecting message paint before start() and the list load occupy the window
            // thread.
            Application.DoEvents();
            _touchPanelClientObject.start();
            if (!TouchPanelCongig.config.noLoadListIndividusOnStart)
            {
                _touchPanelClientObject.loadListIndividus(true, true, true, null);
            }
            // Once startup is done, the screen is left on the wait-for-badge display.
            displayDisplayClass(DisplayClass.DisplayWaitBadge());
        }

        #region affichage

        /// <summary>
        /// Posts a display to the window thread; if the form is disposed it does nothing, and any
        /// exception thrown by BeginInvoke is ignored.
        /// </summary>
        private void displayAsynch(DisplayClass d)
        {
            if (this.IsDisposed) return;
            try
            {
                this.BeginInvoke(new DisplayDelegate(displayDisplayClass), new object[] { d });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Access results use displayMsgAccesDelay_ms, errors and untyped messages use
        /// showMessageDelayMs, and other types use no delay. For example, an accepted access with a
        /// 3000 ms delay shows for 3 s before the tick restores the wait screen. A zero delay, or a
        /// display with a stop button, stays until another display replaces it.
        /// </summary>
        private void displayDisplayClass(DisplayClass d)
        {
            _labels.display(d);
            buttonStop.Visible = d.showStopButton;

            // Stopping first means a countdown left from an earlier message cannot cut the new one
            // short, and re-enabling restarts the count from zero.
            timerRetourAttente.Enabled = false;
            int delai_ms = 0;
            if (d.messageType == DisplayClass.MessageType.checkAccesResultOK || d.messageType == DisplayClass.MessageType.checkAccesResultError)
                delai_ms = TouchPanelCongig.config.displayMsgAccesDelay_ms;
            else if (d.messageType == DisplayClass.MessageType.error || d.messageType == DisplayClass.MessageType.noType)
                delai_ms = TouchPanelCongig.config.showMessageDelayMs;
            if (delai_ms > 0 && !d.showStopButton)
            {
                timerRetourAttente.Interval = delai_ms;
                timerRetourAttente.Enabled = true;
            }
        }

        /// <summary>
        /// Also called directly, with null arguments, by openConfigForm to refresh the screen
        /// according to the current program state.
        /// </summary>
        private void timerRetourAttente_Tick(object sender, EventArgs e)
        {
            // Disabled at once so the timer fires only once per armed display.
            timerRetourAttente.Enabled = false;
            if (_touchPanelClientObject.programState == TouchPanelClientObject.State.blocked)
                displayDisplayClass(DisplayClass.DisplayMainMessage("Accès fermé"));
            else
                displayDisplayClass(DisplayClass.DisplayWaitBadge());
        }

        private void displayServeur(bool connected)
        {
            labelServeur.Text = connected ? "Serveur connecté" : "Serveur non connecté";
            // Uses the accept colour when connected and the refusal colour when not.
            labelServeur.ForeColor = connected ? ClientMIVENIXCommon.ColorConfig.msgAccept : ClientMIVENIXCommon.ColorConfig.msgRefus;
        }

        #endregion

        #region événements du TouchPanelClientObject

        private void tc_EventOnCheckAccesResult(object sender, CheckAccesInfosEventArgs e)
        {
            displayAsynch(DisplayClass.DisplayCheckAccesResult(e.checkAccesInfos));
        }

        private void tc_EventDisplayMessage(string msg)
        {
            displayAsynch(DisplayClass.DisplayMainMessage(msg));
        }

        private void tc_EventDisplayError(string msg)
        {
            displayAsynch(DisplayClass.DisplayError(msg));
        }

        private void tc_EventDisplayWaitbadge(object sender, EventArgs e)
        {
            displayAsynch(DisplayClass.DisplayWaitBadge());
        }

        /// <summary>
        /// Only the blocked state changes the screen here; other state changes are left to later
        /// displays.
        /// </summary>
        private void tc_EventOnProgramState(object sender, EventArgs e)
        {
            if (_touchPanelClientObject.programState == TouchPanelClientObject.State.blocked)
                displayAsynch(DisplayClass.DisplayMainMessage("Accès fermé"));
        }

        private void tc_eventServerConnected(bool val)
        {
            if (this.IsDisposed) return;
            // Marshals the connection flag to displayServeur on the window thread.
            this.BeginInvoke(new EventBool(displayServeur), new object[] { val });
        }

        private void tc_EventDisplayCountPassages(string val)
        {
            // Every change flag is cleared and only the counter is set, so this display targets
            // the counter field alone.
            DisplayClass d = new DisplayClass();
            d.changeIndividu = false;
            d.changeMainMessage = false;
            d.changeAccesMsg = false;
            d.changeInfo = false;
            d.changeCredit = false;
            d.compteur = val;
            displayAsynch(d);
        }

        private void tc_eventSoldesIndiv(object sender, SoldesIndivInfosArgs e)
        {
            displayAsynch(DisplayClass.DisplaySoldesIndividus(e.soldesIndiv));
            // The pre-payment control is only present on pre-payment terminals.
            if (_preEncaissementControl != null)
                _preEncaissementControl.displayEncaisse(e.soldesIndiv);
        }

        private void tc_eventPhotocopie(object sender, PhotocopieEventArgs e)
        {
            displayAsynch(DisplayClass.DisplayPhotocopieInfos(e));
        }

        private void tc_paperStatutChangeEvent(object sender, QUAMERAPaperStatutEventArgs e)
        {
            // Starts from a printer error showing the status text; any OK value other than
            // boolfalse replaces it with the wait screen.
            DisplayClass d = DisplayClass.DisplayDetailErrorMessage("Imprimante", e.statut.ToString());
            if (e.statut.OK != QUAMERABool.boolfalse)
                d = DisplayClass.DisplayWaitBadge();
            displayAsynch(d);
        }

        private void tc_eventOpenConfigForm(object sender, EventArgs e)
        {
            // Posted so the modal dialog opens on the window thread rather than on the thread
            // raising the event.
            this.BeginInvoke(new MethodInvoker(openConfigForm));
        }

        private void tc_eventOpenManualForm(object sender, EventArgs e)
        {
            this.BeginInvoke(new MethodInvoker(openManualForm));
        }

        private void tc_eventRestartAppli(object sender, RestartEventArgs e)
        {
            // The restart request is recorded before the close is posted, so it is already set
            // when the form closes.
            TouchPanelProcessControl.signalRestart(e.restartAction);
            this.BeginInvoke(new MethodInvoker(this.Close));
        }

        #endregion

        #region formulaires

        /// <summary>
        /// ouvre la configuration (badge de configuration ou bouton) et exécute l'action demandée en la fermant
        /// </summary>
        private void openConfigForm()
        {
            // The previous state is restored after the dialog closes, and only then is any chosen
            // action applied.
            TouchPanelClientObject tc = _touchPanelClientObject;
            TouchPanelClientObject.State prevState = tc.programState;
            ConfigForm.Action action = ConfigForm.Action.none;
            TouchPanelClientObject.State newState = prevState;
            using (ConfigForm f = new ConfigForm(tc))
            {
                // While the dialog is open the controller is in the config state.
                tc.programState = TouchPanelClientObject.State.config;
                // Cancelling leaves action at none and newState at prevState, so only the restore
                // and the final refresh happen.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    action = f.action;
                    newState = f.newState;
                }
            }
            this.Focus(); // sous Mono sans gestionnaire de fenêtres, le focus clavier (lecteur de badge) ne revient pas seul
            tc.programState = prevState;

            // The close, restart and update actions return immediately after closing; the other
            // actions fall through to the refresh.
            switch (action)
            {
                case ConfigForm.Action.close:
                    this.Close();
                    return;
                case ConfigForm.Action.restart:
                    TouchPanelProcessControl.signalRestart(RestartAction.restart);
                    this.Close();
                    return;
                case ConfigForm.Action.MAJFromFile:
                    TouchPanelProcessControl.signalRestart(RestartAction.majfromfile);
                    this.Close();
                    return;
                case ConfigForm.Action.MAJfromServeur:
                    TouchPanelProcessControl.signalRestart(RestartAction.majfromserveur);
                    this.Close();
                    return;
                case ConfigForm.Action.loadIndividus:
                    tc.loadListIndividus(true, true, true, null);
                    break;
                case ConfigForm.Action.loadPhotos:
                    tc.loadAllPhotosToFile(WaitForm.ShowProgress("Chargement des photos en cours ..."));
                    WaitForm.Hide();
                    break;
                case ConfigForm.Action.changeState:
                    // Applied after prevState is restored so the chosen state wins; choosing
                    // blocked, for example, makes the refresh below show "Accès fermé".
                    tc.setState(newState);
                    break;
            }
            timerRetourAttente_Tick(null, null);
        }

        /// <summary>
        /// passage manuel : saisie du numéro de l'individu
        /// </summary>
        private void openManualForm()
        {
            string id = "";
            int indivID;
            // The entered text is trimmed and must parse as an int: " 42 " gives individual 42,
            // and cancel or non-numeric text does nothing.
            DialogResult result = GetValueForm.getString(ref id, "Passage manuel : numéro de l'individu");
            this.Focus();
            if (result == DialogResult.OK && int.TryParse(id.Trim(), out indivID))
            {
                _touchPanelClientObject.doManualAccess(indivID);
            }
        }

        private void buttonConfig_Click(object sender, EventArgs e)
        {
            openConfigForm();
        }

        private void buttonForcerRefus_Click(object sender, EventArgs e)
        {
            _touchPanelClientObject.forcerRefus();
        }

        private void buttonBadgeOublie_Click(object sender, EventArgs e)
        {
            using (BadgeOublieForm f = new BadgeOublieForm())
            {
                // getValues reports whether values were entered; focus returns to the form so the
                // badge reader keeps typing into it.
                bool ok = f.getValues();
                this.Focus();
                if (ok)
                    _touchPanelClientObject.checkAccesBadgeOublie(f.badge, f.pass, TouchPanelCongig.config.ticketBadge);
            }
        }

        private void buttonOpenRelay_Click(object sender, EventArgs e)
        {
            _touchPanelClientObject.openRelay();
        }

        /// <summary>
        /// Ends the session through the photocopy controller; the button is only visible when the
        /// current display requests it.
        /// </summary>
        private void buttonStop_Click(object sender, EventArgs e)
        {
            ((TouchPanelClientObjectPhotocop)_touchPanelClientObject).endCurrentSession();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region lecteur de badge clavier

        public void TouchPanelClientForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape discards any partial badge and waits for a new start character.
            if (e.KeyCode == Keys.Escape)
            {
                _badgeClavier = "";
                _badgeClavierCommence = false;
            }
        }

        /// <summary>
        /// lecteur de badge clavier : les caractères sont cumulés jusqu'au caractère de fin
        /// (config.keyboardReaderEndChar, ou Entrée) ; si un caractère de début est configuré, la saisie commence à lui.
        /// </summary>
        public void TouchPanelClientForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A start character of 0 means none is configured, so every printable character is
            // collected.
            char startChar = (char)TouchPanelCongig.config.keyboardReaderStartChar;
            char endChar = (char)TouchPanelCongig.config.keyboardReaderEndChar;
            char c = e.KeyChar;
            // Every keystroke is consumed, so none reaches the focused control.
            e.Handled = true;

            // For example, with start '%' and end '?', the keys "%1234?" reset the buffer on '%',
            // collect "1234" and send "1234" on '?'.
            if (startChar != 0 && c == startChar)
            {
                _badgeClavier = "";
                _badgeClavierCommence = true;
                return;
            }
            if (startChar != 0 && !_badgeClavierCommence)
                return;

            // Carriage return always ends a badge, even when a different end character is
            // configured; a badge that is empty after trimming is dropped.
            if (c == endChar || c == '\r')
            {
                string badge = _badgeClavier.Trim();
                _badgeClavier = "";
                _badgeClavierCommence = false;
                if (badge != "" && _touchPanelClientObject != null)
                    _touchPanelClientObject.DoOnNewBadge(badge, false);
                return;
            }
            // Control characters other than the terminators are discarded.
            if (!char.IsControl(c))
                _badgeClavier += c;
        }

        /// <summary>
        /// un bouton cliqué garde le focus : l'Entrée qui termine un badge clavier en cours le cliquerait
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Enter with a partial badge is treated as the end character and consumed, so it
            // neither clicks the focused button nor is processed twice; an empty buffer leaves
            // Enter to the default processing.
            if (keyData == Keys.Enter && _badgeClavier != "")
            {
                TouchPanelClientForm_KeyPress(this, new KeyPressEventArgs('\r'));
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        #endregion
    }
}
