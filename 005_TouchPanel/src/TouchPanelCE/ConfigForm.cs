/*
 * Fills a settings screen from the shared static TouchPanelCongig.config object and saves that
 * object to its file. The constructor first fills the COM-port combos, the badge-model list and
 * the log-level list. It then calls buttonLoad_Click to copy each config value into its control,
 * and finally attaches textbox_GotFocus to every TextBox in the control tree. The overload that
 * takes a TouchPanelClientObject runs all of that first and then shows the client's state in
 * labels. The Load event then calls displaySecours and shows or hides the restart-server button
 * from config.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using MIVENIX;
using System.IO;
using CodePPC.General;
namespace TouchPanel
{
    public partial class ConfigForm : Form
    {
        public ConfigForm()
        {
            // Must run first: the designer creates the controls here, and every later line in this
            // constructor dereferences them.
            InitializeComponent();
            // Each COM combo holds the items "0" to "29", so an item's index equals its port
            // number; buttonLoad_Click relies on this by assigning the config port number straight
            // to SelectedIndex.
            loadComboCom(comboBox_comNumberBadgeReaderSerial);
            loadComboCom(comboBox_comNumberBadgeReaderSerial2);
            loadComboCom(comboBox_comNumberBadgeReaderSerial3);
            loadComboCom(comboBox_comNumberBadgeReaderSerial4);
            loadComboCom(comboBox_comNumberCompteur);
            loadComboCom(comboBox_comNumberServerAcces);
            loadComboCom(comboBoxAfficheurCom);
            loadComboCom(comboBoxPrinterCom);
            loadComboCom(comboBoxSerialCommandCom);
            // Starts out pointing at the server IP box, before any TextBox has received focus.
            textBox_current = textBox_serverIP;
            comboBox_modelBadge.Items.Clear();
            // Item index i is the ModeleBadge value i, so buttonLoad_Click can select a model with
            // (int)config.modelBadge. If the enum defines no name for some i below 18, ToString
            // gives the number itself as text.
            for (int i = 0; i < 18; i++)
            {
                comboBox_modelBadge.Items.Add(((ModeleBadge)i).ToString());
            }
            // The order of these four items defines the index that is stored as logLevel: 0 is no
            // log and 3 is debug2.
            comboBoxLogLevel.Items.Add("Pas de log");
            comboBoxLogLevel.Items.Add("Log Info");
            comboBoxLogLevel.Items.Add("Log debug1");
            comboBoxLogLevel.Items.Add("Log debug2");
            // The sender and event arguments are unused, so null is passed; this copies the
            // current config into every control.
            buttonLoad_Click(null, null);
            versionLabel.Text ="Version du programme : " +  TouchPanelCongig.config.version;

            // Recurses through the whole tree, so text boxes inside panels or tab pages also get
            // the handler.
            setFocusEvent_forAllTextBox(this);
        }
        /// <summary>
        /// Descends only into controls that are not TextBoxes. Each call adds another handler, so a
        /// second call on the same tree would make textbox_GotFocus run twice per focus.
        /// </summary>
        private void setFocusEvent_forAllTextBox(Control  parent)
        {
            foreach (Control control in parent.Controls)
            { 
                if (control is TextBox)
                {
                    ((TextBox)control).GotFocus += new System.EventHandler(this.textbox_GotFocus);
                }
                else
                {
                    setFocusEvent_forAllTextBox(control);
                }
            }
        }
        /// <summary>
        /// Clearing first keeps repeated calls from appending a second set of 0 to 29.
        /// </summary>
        private void loadComboCom(ComboBox combo)
        {
             combo.Items.Clear();
             for (int i = 0; i < 30; i++)
             {
                 combo.Items.Add(i.ToString());
             }
        }
        /// <summary>
        /// Read-only view of _action for whoever opened the form; nothing in this file assigns it.
        /// </summary>
        public Action action
        {
            get { return this._action; }
        }
        /// <summary>
        /// Read-only view of _newState; nothing in this file assigns it.
        /// </summary>
        public TouchPanel.TouchPanelClientObject.State newState
        {
            get { return this._newState; }
        }
        /// <summary>
        /// Chains to the parameterless constructor, so every control already shows the config
        /// values before the client state is applied. With a null client, the labels keep their
        /// designer text.
        /// </summary>
        public ConfigForm(TouchPanel.TouchPanelClientObject v_touchPanelClientObject)
            : this()
        {
            this._touchPanelClientObject = v_touchPanelClientObject;
            if (this._touchPanelClientObject != null)
            {
                // Ticked only when the client's programState is exactly blocked.
                checkBox_AccesNotActif.Checked = _touchPanelClientObject.programState == TouchPanelClientObject.State.blocked;
                // The list is null until individuals have been loaded; the count label then keeps
                // its designer text.
                if (_touchPanelClientObject.listIndividus != null)
                {
                    labelNIndividus.Text = "Nbr individus = " + _touchPanelClientObject.listIndividus.count.ToString();
                }
                // new DateTime(0) is DateTime.MinValue and serves as the "never loaded from
                // server" marker. Otherwise the date is shown as two-digit day, month and year
                // with 24-hour time.
                if (_touchPanelClientObject.lastLoadFromServeur != new DateTime(0))
                {
                    labelLastLoadFromServeur.Text = "Date chargement serveur : " + this._touchPanelClientObject.lastLoadFromServeur.ToString("dd.MM.yy HH:mm");
                }
                else
                { 
                    labelLastLoadFromServeur.Text = "";
                }
            }
        }

        /// <summary>
        /// Runs after the constructor has already loaded the config into the controls.
        /// </summary>
        private void ConfigForm_Load(object sender, EventArgs e)
        {
            displaySecours();
            buttonRestartMIVENIXServeur.Visible = TouchPanelCongig.config.DisplayRestartServeur;
        }

        /// <summary>
        /// Each combo assignment sits in its own try with an empty catch. Setting SelectedIndex
        /// outside the item range throws ArgumentOutOfRangeException, and the catch then leaves
        /// that combo as it was. For example, a stored port of 35 against items 0 to 29 leaves the
        /// combo unselected, and the loading continues.
        /// </summary>
        private void buttonLoad_Click(object sender, EventArgs e)
        {  
            try
            {
                // The enum value is cast to int and used as the position in the combo's
                // designer-defined items.
                comboBox_serverAccesType.SelectedIndex = (int)TouchPanelCongig.config.serverAccesType;
            }
            catch { }
            try
            {
                comboBox_comNumberServerAcces.SelectedIndex = (int)TouchPanelCongig.config.comNumberServerAcces;
            }
            catch { }
            try
            {
                comboBox_comNumberCompteur.SelectedIndex = (int)TouchPanelCongig.config.comNumberCompteur;
            }
            catch { }
            try
            {
                comboBox_comNumberBadgeReaderSerial.SelectedIndex = TouchPanelCongig.config.comNumberSerialBadgeReader;
            }
            catch { }
            try
            {
                comboBox_comNumberBadgeReaderSerial2.SelectedIndex = TouchPanelCongig.config.comNumberSerialBadgeReader2;
            }
            catch { }
           try
            {
                comboBox_comNumberBadgeReaderSerial3.SelectedIndex = TouchPanelCongig.config.comNumberSerialBadgeReader3;
            }
            catch { }
            try
            {
                comboBox_comNumberBadgeReaderSerial4.SelectedIndex = TouchPanelCongig.config.comNumberSerialBadgeReader4;
            }
            catch { }
            // Plain assignments such as this one are not guarded, since they cannot go out of
            // range.
            checkBoxModeCompteur.Checked = TouchPanelCongig.config.modeCompteur;
            try
            {
                comboBoxLogLevel.SelectedIndex = TouchPanelCongig.config.logLevel;
            }
            catch { }
            textBox_serverIP.Text = TouchPanelCongig.config.serverIP;
            checkBox_showDivision.Checked = TouchPanelCongig.config.showDivision;
            checkBox_showValiderFermer.Checked = TouchPanelCongig.config.showValiderFermer;
            checkBox_showMessage.Checked = TouchPanelCongig.config.showMessage;
            checkBoxResaForNextRepas.Checked = TouchPanelCongig.config.resaForNextRepas;
            checkBox_resaDeleteAllowedForNextDay.Checked = TouchPanelCongig.config.resaDeleteAllowedForNextDay;
            checkBoxconfirmEachResa.Checked = TouchPanelCongig.config.confirmEachResa;
            checkBoxcloseResaOnValidation.Checked = TouchPanelCongig.config.closeResaOnValidation;
            textBox_titreTicket.Text = TouchPanelCongig.config.ticketTitre;
            checkBox_loadListIndividuFromServeurWithMethodTextFile.Checked = TouchPanelCongig.config.loadListIndividuFromServeurWithMethodTextFile;
            textBox_showMessageDelayMs.Text = TouchPanelCongig.config.showMessageDelayMs.ToString();
            textBox_readerID.Text = TouchPanelCongig.config.readerID.ToString();
            checkBox_noLoadListIndividusOnStart.Checked = TouchPanelCongig.config.noLoadListIndividusOnStart;
            checkBox_loadFichierBadgesfromServeur.Checked = TouchPanelCongig.config.loadFichierBadgesfromServeur;
            checkBoxSecoursMode.Checked = TouchPanelCongig.config.secoursMode;
            // The caption matches the ticked state only as loaded here; this method does not
            // update it later.
            if (checkBoxSecoursMode.Checked)
                checkBoxSecoursMode.Text = "Mode secours actif";
            else
                checkBoxSecoursMode.Text = "Mode secours inactif";
            checkBox_activeTimerCheckConnexionIfConnected.Checked = TouchPanelCongig.config.activeTimerCheckConnexionIfConnected;
            checkBox_activeTimerCheckConnexionIfNotConnected.Checked = TouchPanelCongig.config.activeTimerCheckConnexionIfNotConnected;
            checkBox_activeTimerCheckConnexionIfSecoursMode.Checked = TouchPanelCongig.config.activeTimerCheckConnexionIfSecoursMode;
            setService(TouchPanelCongig.config.service);
            textBox_displayMsgAccesDelay_ms.Text = TouchPanelCongig.config.displayMsgAccesDelay_ms.ToString();
            textBox_openRelayDelay_ms.Text = TouchPanelCongig.config.openRelayDelay_ms.ToString();
            textBox_comNumberRelay.Text = TouchPanelCongig.config.comNumberRelay.ToString();
            textBox_relay1_lecteurID.Text = TouchPanelCongig.config.relay1_lecteurID.ToString();
            textBox_openRelay2Delay_ms.Text = TouchPanelCongig.config.openRelay2Delay_ms.ToString();
            textBox_openRelay3Delay_ms.Text = TouchPanelCongig.config.openRelay3Delay_ms.ToString();
            textBox_openRelay4Delay_ms.Text = TouchPanelCongig.config.openRelay4Delay_ms.ToString();
            textBox_mainMessageWait.Text = TouchPanelCongig.config.mainMessageWait;
            textBox_comNumberRelay2.Text = TouchPanelCongig.config.comNumberRelay2.ToString();
            textBox_comNumberRelay3.Text = TouchPanelCongig.config.comNumberRelay3.ToString();
            textBox_comNumberRelay4.Text = TouchPanelCongig.config.comNumberRelay4.ToString();
            textBox_relay2_lecteurID.Text = TouchPanelCongig.config.relay2_lecteurID.ToString();
            textBox_relay3_lecteurID.Text = TouchPanelCongig.config.relay3_lecteurID.ToString();
            textBox_relay4_lecteurID.Text = TouchPanelCongig.config.relay4_lecteurID.ToString();
            textBox_readerID_COM1.Text = TouchPanelCongig.config.readerID_COM1.ToString();
            textBox_readerID_COM2.Text = TouchPanelCongig.config.readerID_COM2.ToString();
            textBox_readerID_COM3.Text = TouchPanelCongig.config.readerID_COM3.ToString();
            textBox_readerID_COM4.Text = TouchPanelCongig.config.readerID_COM4.ToString();
            textBox_readerID_USB.Text = TouchPanelCongig.config.readerID_USB.ToString();
            textBox_inputLecteur1.Text = TouchPanelCongig.config.inputLecteur1.ToString();
            textBox_inputLecteur2.Text = TouchPanelCongig.config.inputLecteur2.ToString();
            textBox_openRelayDelayInput1_ms.Text = TouchPanelCongig.config.openRelayDelayInput1_ms.ToString();
            textBox_openRelayDelayInput2_ms.Text = TouchPanelCongig.config.openRelayDelayInput2_ms.ToString();
            textBox_inputRelay1.Text = TouchPanelCongig.config.inputRelay1.ToString();
            textBox_inputRelay2.Text = TouchPanelCongig.config.inputRelay2.ToString();
            // The config stores an int; the box is ticked only when the value is exactly 1.
            checkBox_inputEtatRelay.Checked = TouchPanelCongig.config.inputEtatRelay == 1;
            textBox_phidgetInitComNumberRelay.Text = TouchPanelCongig.config.phidgetInitComNumberRelay.ToString();
            checkBox_isBornePreEncaissement.Checked = TouchPanelCongig.config.isBornePreEncaissement;
            checkBox_isBorneConsultation.Checked = TouchPanelCongig.config.borneConsultation;
            checkBoxBorneEnrollement.Checked  = TouchPanelCongig.config.borneEnrollement ;
            checkBoxModeCompteur.Checked = TouchPanelCongig.config.modeCompteur;
            textBoxSites.Text = TouchPanelCongig.config.sitesID;
            // A value of zero or less leaves the text box with whatever text it already had.
            if (TouchPanelCongig.config.secoursNPassageMaxIndividu > 0)
            {
                textBox_secoursNPassageMaxIndividu.Text = TouchPanelCongig.config.secoursNPassageMaxIndividu.ToString();
            }
            if (TouchPanelCongig.config.ckeckCountPassageInterval_ms > 0)
            {
                // The integer division runs before the cast to double, so Math.Round gets a whole
                // number. For example, 2500 ms gives 2500/1000 = 2, and the box shows "2".
                textBox_ckeckCountPassageInterval_sec.Text = Math.Round((double)(TouchPanelCongig.config.ckeckCountPassageInterval_ms / 1000)).ToString();
            }
            textBoxserverPort.Text = TouchPanelCongig.config.serverPort.ToString();
            checkBox_loadListIndividusOnService.Checked = TouchPanelCongig.config.loadListIndividusOnService;
            textBox_loadListIndividusHeures.Text = TouchPanelCongig.config.loadListIndividusHeures;
            textBox_badgeForcerRefus.Text = TouchPanelCongig.config.badgeForcerRefus;
            textBox_badgeConfig.Text = TouchPanelCongig.config.badgeConfig;
            checkBoxCompteurLecteurSeul.Checked = TouchPanelCongig.config.compteurLecteurSeul;
            // Inverted: the box is ticked when displayTotalPassagesOnService is false.
            checkBox_NoDisplayTotalPassagesOnService.Checked = !TouchPanelCongig.config.displayTotalPassagesOnService;
            checkBox_buttonForcerRefus.Checked = TouchPanelCongig.config.buttonForcerRefus;
            checkBox_buttonConfig.Checked = TouchPanelCongig.config.buttonConfig;
            checkBoxDisplayRestartServeur.Checked = TouchPanelCongig.config.DisplayRestartServeur;
            checkBox_ticketBadge.Checked = TouchPanelCongig.config.ticketBadge;
            checkBox_dupliqueurAffichage.Checked = TouchPanelCongig.config.dupliqueurAffichage;
            // Unlike the guarded combos above, an out-of-range value on these four assignments
            // throws out of this method, and from the constructor also out of the constructor.
            comboBox_modelBadge.SelectedIndex = (int)TouchPanelCongig.config.modelBadge;
            comboBoxSerialCommandCom.SelectedIndex = TouchPanelCongig.config.serialCommandCom;
            comboBoxPrinterCom.SelectedIndex = TouchPanelCongig.config.printerCom;
            comboBoxAfficheurCom.SelectedIndex = TouchPanelCongig.config.afficheurCom;
            textBoxprinterName.Text = TouchPanelCongig.config.printerName;
            checkBox_printTicketPassage.Checked = TouchPanelCongig.config.printTicketPassage;
            checkBox_buttonClose_show.Checked = TouchPanelCongig.config.buttonClose_show;
            checkBox_buttonCafetOpen.Checked = TouchPanelCongig.config.buttonCafetOpen_show;
            checkBox_badgeOublie.Checked = TouchPanelCongig.config.badgeOublie;
            checkBoxButtonOpenRelay.Checked = TouchPanelCongig.config.buttonOpenRelay;
            textBox_inputEmpecheAcces.Text = TouchPanelCongig.config.inputEmpecheAcces.ToString();
            checkBox_inputEmpecheAccesOnHigh.Checked = TouchPanelCongig.config.inputEmpecheAccesOnHigh;
            textBox_EmpecheAccesMessage.Text = TouchPanelCongig.config.EmpecheAccesMessage;
            checkBox_displayRelayTest.Checked = TouchPanelCongig.config.displayRelayTest;
            checkBoxServeurAction.Checked = TouchPanelCongig.config.serveurAction;
            // This flag comes from a static field on ClientSocket, not from the config object.
            checkBoxDisconnectAfterEachCall.Checked = MIVENIX.ClientSocket.disconnectAfterEachCall;
            textBoxprestationsDes.Text = MIVENIX.TouchPanelCongig.config.prestationsDes;
            textBoxPrestationsID.Text = MIVENIX.TouchPanelCongig.config.prestationsID;
            checkBoxPrestationChoisir.Checked = MIVENIX.TouchPanelCongig.config.prestationChoisir;
            // printerPaperEnd values 0, 1 and 2 select the three paper-end radio buttons in that
            // order; any other value leaves all three unchecked.
            radioButtonPaperNoControl.Checked = MIVENIX.TouchPanelCongig.config.printerPaperEnd == 0;
            radioButtonPaperBlock.Checked = MIVENIX.TouchPanelCongig.config.printerPaperEnd == 1;
            radioButtonpaperwarning.Checked = MIVENIX.TouchPanelCongig.config.printerPaperEnd == 2;
        }
      


        /// <summary>
        /// Shows the raw config file in a text box. The box is cleared first, so if the file is
        /// missing or unreadable, the empty catch leaves it blank.
        /// </summary>
        private void loadFileConfigToMemo()
        {
            textBoxXMLFile.Text = "";
            try
            {
                using (StreamReader sr = new StreamReader(TouchPanelCongig.XMLFilename))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // ReadLine strips line terminators, so "\r\n" is added back; a multiline
                        // TextBox needs CRLF to break the lines.
                        textBoxXMLFile.Text = textBoxXMLFile.Text + line + "\r\n";
                    }
                }
            }
            catch
            {
            }
        }

       

        #region buttons etat fichier XML et registry

        /// <summary>
        /// Only writes the current config object to its file; this handler does not read any values
        /// back from the controls.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
              TouchPanelCongig.saveToFile();
        }

        #endregion
    }
}
