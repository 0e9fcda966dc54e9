/*
 * Builds ConfigForm's controls in code. The top tab control gets four pages, and the Configuration
 * page nests a second tab control with eleven sub-pages. One init method per page fills each of
 * them, using small layout helpers on a grid of 30-pixel rows and two columns (x 5 and x 300). The
 * fields are assigned here, and event handlers are attached as controls are made. Every value
 * control is left empty here, and every combo gets its items here or not at all. Pages must exist
 * before their init methods run, and tabControlConfig must exist before sousPage adds sub-pages to
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Création des contrôles de ConfigForm (les champs sont déclarés dans ConfigForm.Designer.cs).
    /// tabControl1 : Actions (libre), Configuration, Autres, Test (protégés par ConfirmBadgeForm).
    /// tabControlConfig : 11 onglets, l'onglet 10 est le fichier de configuration (tabControlConfig_SelectedIndexChanged).
    /// </summary>
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Row pitch used by ligne: row n is at 8 + 30·n, e.g. row 3 at y = 98.
        /// </summary>
        private const int C_HauteurLigne = 30;

        /// <summary>
        /// The tab pages are created and added before the init methods, which put controls on them.
        /// The form keeps a fixed 800×480 client area. The Load and Closing handlers are attached
        /// last.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.tabControl1 = new TabControl();
            this.tabPageActions = new TabPage("Actions");
            this.tabPageConfig = new TabPage("Configuration");
            this.tabPageOthers = new TabPage("Autres");
            this.tabPageTest = new TabPage("Test");
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Font = new Font("Tahoma", 11F);
            this.tabControl1.TabPages.Add(this.tabPageActions);
            this.tabControl1.TabPages.Add(this.tabPageConfig);
            this.tabControl1.TabPages.Add(this.tabPageOthers);
            this.tabControl1.TabPages.Add(this.tabPageTest);
            this.tabControl1.SelectedIndexChanged += new EventHandler(this.tabControl1_SelectedIndexChanged);
            this.Controls.Add(this.tabControl1);

            initPageActions();
            initPageConfig();
            initPageOthers();
            initPageTest();

            this.ClientSize = new Size(800, 480);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Configuration";
            this.Load += new EventHandler(this.ConfigForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ConfigForm_Closing);
            this.ResumeLayout(false);
        }

        #region onglet Actions

        /// <summary>
        /// Three information labels start empty. There are three columns of 250×45 buttons: x 5,
        /// the emergency-mode panel at x 270, and x 540. Rows step by 50 px so 45-pixel buttons
        /// keep a 5-pixel gap.
        /// </summary>
        private void initPageActions()
        {
            TabPage p = this.tabPageActions;
            this.versionLabel = new Label();
            placer(this.versionLabel, p, "", 5, 5, 500, 22);
            this.labelNIndividus = new Label();
            placer(this.labelNIndividus, p, "", 5, 30, 500, 22);
            this.labelLastLoadFromServeur = new Label();
            placer(this.labelLastLoadFromServeur, p, "", 5, 55, 500, 22);

            this.buttonReloadIndividus = bouton(p, "Recharger les individus", 5, 85, new EventHandler(this.buttonReloadIndividus_Click));
            // DialogResult OK also closes the form when it is shown modally, after the click
            // handler has run.
            this.buttonReloadIndividus.DialogResult = DialogResult.OK;
            this.buttonLoadListIndividusFromFile = bouton(p, "Charger les individus (en fond)", 5, 135, new EventHandler(this.buttonLoadListIndividusFromFile_Click_1));
            this.buttonLoadPhotosFromServeur = bouton(p, "Charger les photos du serveur", 5, 185, new EventHandler(this.buttonLoadPhoto_Click));

            this.checkBox_AccesNotActif = new CheckBox();
            placer(this.checkBox_AccesNotActif, p, "Accès bloqués", 5, 240, 250, 30);
            // The handler named CheckStateChanged is wired to Click, which a user click raises but
            // setting Checked in code does not, so loading the value does not trigger it.
            this.checkBox_AccesNotActif.Click += new EventHandler(this.checkBox_AccesNotActif_CheckStateChanged);

            this.ButtonOpenRelay = new PictureBox();
            // A coloured PictureBox used as a button; null text leaves its Text untouched.
            placer(this.ButtonOpenRelay, p, null, 5, 280, 60, 45);
            this.ButtonOpenRelay.BackColor = ClientMIVENIXCommon.ColorConfig.msgAccept;
            this.ButtonOpenRelay.BorderStyle = BorderStyle.FixedSingle;
            this.ButtonOpenRelay.Click += new EventHandler(this.ButtonOpenRelay_Click_1);
            // A label at y 290, plus libelle's 3-pixel offset, sits beside the middle of the
            // 45-high box placed at y 280.
            libelle(p, "Ouvrir le relais 1", 70, 290, 180);

            this.panelSecours = new Panel();
            // Child coordinates below are relative to this panel, not to the tab page.
            placer(this.panelSecours, p, null, 270, 85, 255, 185);
            this.panelSecours.BorderStyle = BorderStyle.FixedSingle;
            this.checkBoxSecoursMode = new CheckBox();
            placer(this.checkBoxSecoursMode, this.panelSecours, "Mode secours inactif", 5, 5, 240, 30);
            // Click again, so filling the box from the configuration does not run the handler.
            this.checkBoxSecoursMode.Click += new EventHandler(this.checkBoxSecoursMode_Click);
            this.buttonSecoursONOFF = bouton(this.panelSecours, "Mode secours ON / OFF", 5, 40, new EventHandler(this.buttonSecoursONOFF_Click));
            this.labelNSecoursLabel = libelle(this.panelSecours, "Passages à exporter :", 5, 90, 170);
            this.labelNSecours = new Label();
            // y 93 lines up with the label placed at 90, which libelle draws at 93.
            placer(this.labelNSecours, this.panelSecours, "", 180, 93, 65, 22);
            this.buttonSecoursExport = bouton(this.panelSecours, "Exporter les passages", 5, 125, new EventHandler(this.buttonSecoursExport_Click));

            this.buttonhelp = bouton(p, "Aide", 540, 85, new EventHandler(this.buttonhelp_Click));
            this.buttonRestart = bouton(p, "Redémarrer le programme", 540, 135, new EventHandler(this.buttonRestart_Click));
            this.buttonCloseAppli = bouton(p, "Quitter le programme", 540, 185, new EventHandler(this.buttonCloseAppli_Click));
            // Like the reload button, DialogResult OK closes a modally shown form after its
            // handler.
            this.buttonCloseAppli.DialogResult = DialogResult.OK;
            // button1_Click is shared by the Fermer buttons on all four pages.
            this.buttonClose2 = bouton(p, "Fermer", 540, 370, new EventHandler(this.button1_Click));
        }

        #endregion

        #region onglet Configuration

        private void initPageConfig()
        {
            TabPage p = this.tabPageConfig;
            this.tabControlConfig = new TabControl();
            // Takes 590×375 of the page, leaving a strip from x 595 for the keypad and a row at y
            // 380 for the buttons.
            placer(this.tabControlConfig, p, null, 0, 0, 590, 375);
            // Multiline lets the eleven tabs wrap onto several rows within 590 px.
            this.tabControlConfig.Multiline = true;
            this.tabControlConfig.Font = new Font("Tahoma", 9F);
            // The order of these calls fixes each sub-page's index, so moving one shifts the index
            // of the Fichier page.
            this.tabPageConfigMain = sousPage("Serveur");
            this.tabPageAffichage = sousPage("Affichage");
            this.tabPageOptions = sousPage("Boutons");
            this.tabPageConfigAutres = sousPage("Modes");
            this.tabPageSecours = sousPage("Secours");
            this.tabPageBadge = sousPage("Badges");
            this.tabPagePeriph = sousPage("Périphériques");
            this.tabPageInput = sousPage("Relais / entrées");
            this.tabPageLecteurs = sousPage("Lecteurs");
            this.tabPageResa = sousPage("Réservation");
            this.tabPageConfigDetail = sousPage("Fichier");
            this.tabControlConfig.SelectedIndexChanged += new EventHandler(this.tabControlConfig_SelectedIndexChanged);

            // Must come after the sousPage calls, because each method reads the tab-page field set
            // above.
            initSousPageServeur();
            initSousPageAffichage();
            initSousPageBoutons();
            initSousPageModes();
            initSousPageSecours();
            initSousPageBadges();
            initSousPagePeripheriques();
            initSousPageRelais();
            initSousPageLecteurs();
            initSousPageResa();
            initSousPageFichier();

            this.panelNum = new Panel();
            placer(this.panelNum, p, null, 595, 5, 190, 260);
            // Key i goes to column i % 3 and row i / 3. "1" lands at (0,0), "9" (i = 8) at
            // (124,128), "." (i = 9) at (0,192) and "0" at (62,192), so Eff. takes the free slot
            // at (124,192).
            string[] touches = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", ".", "0" };
            for (int i = 0; i < touches.Length; i++)
            {
                Button touche = new Button();
                placer(touche, this.panelNum, touches[i], (i % 3) * 62, (i / 3) * 64, 60, 60);
                touche.Font = new Font("Tahoma", 14F);
                // All eleven keys share one handler and are not kept in fields, so only sender
                // tells them apart.
                touche.Click += new EventHandler(this.button_numAdresseIP_0_Click);
            }
            this.button_numAdresseIP_del = new Button();
            placer(this.button_numAdresseIP_del, this.panelNum, "Eff.", 124, 192, 60, 60);
            this.button_numAdresseIP_del.Click += new EventHandler(this.button_numAdresseIP_del_Click);

            // bouton makes 250-pixel buttons; the widths here are cut so four fit the row: 0–140,
            // 145–285, 290–460 and 595–780.
            this.buttonSaveGeneral = bouton(p, "Enregistrer", 0, 380, new EventHandler(this.buttonSaveGeneral_Click));
            this.buttonSaveGeneral.Width = 140;
            this.buttonLoad = bouton(p, "Recharger", 145, 380, new EventHandler(this.buttonLoad_Click));
            this.buttonLoad.Width = 140;
            this.buttonDefaut = bouton(p, "Config. par défaut", 290, 380, new EventHandler(this.buttonDefaultConfig_Click));
            this.buttonDefaut.Width = 170;
            this.buttonCloseGeneral = bouton(p, "Fermer", 595, 380, new EventHandler(this.button1_Click));
            this.buttonCloseGeneral.Width = 185;
        }

        private void initSousPageServeur()
        {
            TabPage p = this.tabPageConfigMain;
            libelle(p, "Accès au serveur", 5, ligne(0), 190);
            this.comboBox_serverAccesType = new ComboBox();
            this.comboBox_serverAccesType.DropDownStyle = ComboBoxStyle.DropDownList;
            // The items are the enum names, so the selected text maps back to ServerAccesType by
            // name.
            this.comboBox_serverAccesType.Items.AddRange(Enum.GetNames(typeof(ServerAccesType)));
            placer(this.comboBox_serverAccesType, p, null, 200, ligne(0), 150, 24);
            this.comboBox_serverAccesType.SelectedIndexChanged += new EventHandler(this.comboBox_serverAccesType_SelectedIndexChanged);

            this.labelServeurConnection = libelle(p, "Adresse IP du serveur Pelmeno", 5, ligne(1), 190);
            this.textBox_serverIP = new TextBox();
            placer(this.textBox_serverIP, p, null, 200, ligne(1), 150, 24);
            // Takes the same place as textBox_serverIP and starts hidden, so showing it alongside
            // the IP box would overlap the two.
            this.comboBox_comNumberServerAcces = comboCom(p, 200, ligne(1));
            this.comboBox_comNumberServerAcces.Visible = false;

            this.labelserverPort = libelle(p, "Port du serveur", 5, ligne(2), 190);
            this.textBoxserverPort = new TextBox();
            placer(this.textBoxserverPort, p, null, 200, ligne(2), 80, 24);
            this.buttonserverPortDefault = new Button();
            // Moved up 2 px and made 28 high so it is centred on the 24-high text box of the same
            // row.
            placer(this.buttonserverPortDefault, p, "Défaut", 290, ligne(2) - 2, 80, 28);
            this.buttonserverPortDefault.Click += new EventHandler(this.buttonserverPortDefault_Click);

            this.textBox_readerID = texte(p, "Identifiant du lecteur", 0, 3);
            libelle(p, "Niveau de log", 5, ligne(4), 190);
            // Gets no items here.
            this.comboBoxLogLevel = new ComboBox();
            this.comboBoxLogLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            placer(this.comboBoxLogLevel, p, null, 200, ligne(4), 150, 24);

            libelle(p, "Service", 5, ligne(5), 190);
            this.comboBoxService = new ComboBox();
            this.comboBoxService.DropDownStyle = ComboBoxStyle.DropDownList;
            // The empty first item gives a choice of no service at index 0.
            this.comboBoxService.Items.AddRange(new object[] { "", "Restauration", "Photocopie", "Accès" });
            placer(this.comboBoxService, p, null, 200, ligne(5), 150, 24);
            this.comboBoxService.SelectedIndexChanged += new EventHandler(this.comboBoxService_SelectedIndexChanged);
            this.checkBox_photocopie = caseACocher(p, "Photocopie", 0, 6);
            // This box uses CheckStateChanged, which also fires when Checked is set in code,
            // unlike the Click-wired boxes.
            this.checkBox_photocopie.CheckStateChanged += new EventHandler(this.checkBox_photocopie_CheckStateChanged_1);
            this.buttonPhotocopieParams = new Button();
            placer(this.buttonPhotocopieParams, p, "Paramètres photocopie", 290, ligne(6) - 2, 200, 28);
            this.buttonPhotocopieParams.Click += new EventHandler(this.buttonPhotocopieParams_Click);
            this.label_phidgetInitComNumberRelay = libelle(p, "Relais Phidget à l'initialisation", 5, ligne(7), 190);
            this.textBox_phidgetInitComNumberRelay = new TextBox();
            placer(this.textBox_phidgetInitComNumberRelay, p, null, 200, ligne(7), 80, 24);
        }

        private void initSousPageAffichage()
        {
            TabPage p = this.tabPageAffichage;
            libelle(p, "Message d'attente", 5, ligne(0), 190);
            this.textBox_mainMessageWait = new TextBox();
            placer(this.textBox_mainMessageWait, p, null, 200, ligne(0), 360, 24);
            // Delays are entered as free text; nothing here restricts them to numbers.
            this.textBox_displayMsgAccesDelay_ms = texte(p, "Durée du résultat (ms)", 0, 1);
            this.textBox_showMessageDelayMs = texte(p, "Durée des messages (ms)", 0, 2);
            this.checkBox_showMessage = caseACocher(p, "Afficher les messages", 0, 3);
            this.checkBox_showDivision = caseACocher(p, "Afficher la division", 0, 4);
            this.checkBox_showValiderFermer = caseACocher(p, "Boutons Valider / Fermer", 0, 5);
            this.checkBox_NoDisplayTotalPassagesOnService = caseACocher(p, "Ne pas afficher le total du service", 0, 6);
            this.checkBox_dupliqueurAffichage = caseACocher(p, "Dupliquer l'affichage", 0, 7);
        }

        private void initSousPageBoutons()
        {
            TabPage p = this.tabPageOptions;
            this.checkBox_buttonForcerRefus = caseACocher(p, "Bouton forcer refus", 0, 0);
            this.checkBox_buttonConfig = caseACocher(p, "Bouton configuration", 0, 1);
            this.checkBox_buttonClose_show = caseACocher(p, "Bouton fermer", 0, 2);
            this.checkBox_buttonCafetOpen = caseACocher(p, "Bouton ouverture cafétéria", 0, 3);
            this.checkBoxButtonOpenRelay = caseACocher(p, "Bouton ouverture relais", 0, 4);
            this.checkBox_badgeOublie = caseACocher(p, "Bouton badge oublié", 0, 5);
            this.checkBox_displayRelayTest = caseACocher(p, "Bouton test relais", 0, 6);
            this.checkBoxDisplayRestartServeur = caseACocher(p, "Bouton redémarrage du serveur", 0, 7);
        }

        /// <summary>
        /// Two columns: rows 0–4 on the left, rows 0–3 on the right at x 300. The hours field on
        /// row 6 uses a 250-pixel label and starts at x 260, wider than the texte helper allows.
        /// </summary>
        private void initSousPageModes()
        {
            TabPage p = this.tabPageConfigAutres;
            this.checkBox_isBornePreEncaissement = caseACocher(p, "Borne de pré-encaissement", 0, 0);
            this.checkBox_isBorneConsultation = caseACocher(p, "Borne de consultation", 0, 1);
            this.checkBoxBorneEnrollement = caseACocher(p, "Borne d'enregistrement Korrigo", 0, 2);
            this.checkBoxModeCompteur = caseACocher(p, "Compteur à l'écran", 0, 3);
            this.checkBoxServeurAction = caseACocher(p, "Actions du serveur", 0, 4);
            this.checkBox_noLoadListIndividusOnStart = caseACocher(p, "Individus non chargés au démarrage", 1, 0);
            this.checkBox_loadListIndividusOnService = caseACocher(p, "Individus chargés à chaque service", 1, 1);
            this.checkBox_loadListIndividuFromServeurWithMethodTextFile = caseACocher(p, "Individus chargés par fichier texte", 1, 2);
            this.checkBox_loadFichierBadgesfromServeur = caseACocher(p, "Fichier badges chargé du serveur", 1, 3);
            libelle(p, "Heures de chargement des individus", 5, ligne(6), 250);
            this.textBox_loadListIndividusHeures = new TextBox();
            placer(this.textBox_loadListIndividusHeures, p, null, 260, ligne(6), 200, 24);
        }

        /// <summary>
        /// The sites box takes text, with '.' as the separator; the three boxes below come after a
        /// caption on row 2.
        /// </summary>
        private void initSousPageSecours()
        {
            TabPage p = this.tabPageSecours;
            this.textBox_secoursNPassageMaxIndividu = texte(p, "Passages maxi par individu", 0, 0);
            libelle(p, "Sites (séparés par '.')", 5, ligne(1), 190);
            this.textBoxSites = new TextBox();
            placer(this.textBoxSites, p, null, 200, ligne(1), 200, 24);
            libelle(p, "Test de connexion au serveur :", 5, ligne(2), 300);
            this.checkBox_activeTimerCheckConnexionIfConnected = caseACocher(p, "si connecté", 0, 3);
            this.checkBox_activeTimerCheckConnexionIfNotConnected = caseACocher(p, "si non connecté", 0, 4);
            this.checkBox_activeTimerCheckConnexionIfSecoursMode = caseACocher(p, "en mode secours", 0, 5);
        }

        private void initSousPageBadges()
        {
            TabPage p = this.tabPageBadge;
            libelle(p, "Badges de configuration", 5, ligne(0), 190);
            this.textBox_badgeConfig = new TextBox();
            placer(this.textBox_badgeConfig, p, null, 200, ligne(0), 360, 24);
            libelle(p, "Badges forcer refus", 5, ligne(1), 190);
            this.textBox_badgeForcerRefus = new TextBox();
            placer(this.textBox_badgeForcerRefus, p, null, 200, ligne(1), 360, 24);
            libelle(p, "Modèle de badge", 5, ligne(2), 190);
            this.comboBox_modelBadge = new ComboBox();
            this.comboBox_modelBadge.DropDownStyle = ComboBoxStyle.DropDownList;
            placer(this.comboBox_modelBadge, p, null, 200, ligne(2), 250, 24);
            // Buttons are 45 high and outgrow the 30-pixel row. The first starts at ligne(4) = 128
            // and ends at 173, so the second is placed at ligne(5) + 20 = 178.
            this.buttonAddBadgesProx = bouton(p, "Ajouter les badges prox", 5, ligne(4), new EventHandler(this.buttonAddBadgesProx_Click));
            this.buttonAddBadgesCodeBarre = bouton(p, "Ajouter les badges code barre", 5, ligne(5) + 20, new EventHandler(this.buttonAddBadgesCodeBarre_Click));
            // At x 300 on the same row as the prox button, which ends at 5 + 250 = 255.
            this.buttonBadgesClear = bouton(p, "Effacer les badges", 300, ligne(4), new EventHandler(this.buttonBadgesClear_Click));
        }

        /// <summary>
        /// The left column holds COM combos at x 200; the right column, from x 300, puts its inputs
        /// at x 475.
        /// </summary>
        private void initSousPagePeripheriques()
        {
            TabPage p = this.tabPagePeriph;
            libelle(p, "Compteur : port COM", 5, ligne(0), 190);
            this.comboBox_comNumberCompteur = comboCom(p, 200, ligne(0));
            this.textBox_ckeckCountPassageInterval_sec = texte(p, "Compteur : interrogation (s)", 0, 1);
            this.checkBoxCompteurLecteurSeul = caseACocher(p, "Compteur du lecteur seul", 0, 2);
            libelle(p, "Afficheur : port COM", 5, ligne(3), 190);
            this.comboBoxAfficheurCom = comboCom(p, 200, ligne(3));
            libelle(p, "Commande série : port COM", 5, ligne(4), 190);
            this.comboBoxSerialCommandCom = comboCom(p, 200, ligne(4));

            libelle(p, "Imprimante : port COM", 300, ligne(0), 170);
            this.comboBoxPrinterCom = comboCom(p, 475, ligne(0));
            libelle(p, "Imprimante Windows", 300, ligne(1), 170);
            this.textBoxprinterName = new TextBox();
            placer(this.textBoxprinterName, p, null, 475, ligne(1), 100, 24);
            libelle(p, "Titre du ticket", 300, ligne(2), 170);
            this.textBox_titreTicket = new TextBox();
            placer(this.textBox_titreTicket, p, null, 475, ligne(2), 100, 24);
            this.checkBox_printTicketPassage = caseACocher(p, "Ticket à chaque passage", 1, 3);
            this.checkBox_ticketBadge = caseACocher(p, "Ticket badge", 1, 4);

            // The three radio buttons share panel18 as parent, and Windows Forms makes radio
            // buttons in one container exclusive, so checking one clears the others.
            this.panel18 = new Panel();
            placer(this.panel18, p, null, 5, ligne(6), 570, 60);
            libelle(this.panel18, "Fin de papier :", 0, 0, 150);
            this.radioButtonPaperNoControl = new RadioButton();
            placer(this.radioButtonPaperNoControl, this.panel18, "Pas de contrôle", 150, 0, 140, 26);
            this.radioButtonPaperBlock = new RadioButton();
            placer(this.radioButtonPaperBlock, this.panel18, "Bloquer", 295, 0, 110, 26);
            this.radioButtonpaperwarning = new RadioButton();
            placer(this.radioButtonpaperwarning, this.panel18, "Avertir", 410, 0, 110, 26);
        }

        private void initSousPageRelais()
        {
            TabPage p = this.tabPageInput;
            // Column headers on row 0 at x 70, 145 and 220 match the three boxes relais places on
            // each relay row.
            libelle(p, "COM / n°", 70, ligne(0), 70);
            libelle(p, "Durée (ms)", 145, ligne(0), 70);
            libelle(p, "Lecteur ID", 220, ligne(0), 75);
            // Relays 1–4 go on rows 1–4 through relais(n), and the two out parameters receive the
            // delay and reader-ID boxes of the same row.
            this.textBox_comNumberRelay = relais(p, 1, out this.textBox_openRelayDelay_ms, out this.textBox_relay1_lecteurID);
            this.textBox_comNumberRelay2 = relais(p, 2, out this.textBox_openRelay2Delay_ms, out this.textBox_relay2_lecteurID);
            this.textBox_comNumberRelay3 = relais(p, 3, out this.textBox_openRelay3Delay_ms, out this.textBox_relay3_lecteurID);
            this.textBox_comNumberRelay4 = relais(p, 4, out this.textBox_openRelay4Delay_ms, out this.textBox_relay4_lecteurID);

            this.textBox_inputLecteur1 = texte(p, "Entrée lecteur 1", 0, 5);
            this.textBox_inputLecteur2 = texte(p, "Entrée lecteur 2", 0, 6);
            this.textBox_inputEmpecheAcces = texte(p, "Entrée empêche l'accès", 0, 7);
            this.checkBox_inputEmpecheAccesOnHigh = caseACocher(p, "Accès empêché sur état haut", 0, 8);
            libelle(p, "Message", 5, ligne(9), 190);
            this.textBox_EmpecheAccesMessage = new TextBox();
            placer(this.textBox_EmpecheAccesMessage, p, null, 200, ligne(9), 360, 24);

            // Right-hand column from row 5; checkBox_inputEtatRelay sits on row 1 at x 300, just
            // right of the relay grid, which ends at 220 + 65 = 285.
            this.textBox_inputRelay1 = texte(p, "Entrée relais 1", 1, 5);
            this.textBox_openRelayDelayInput1_ms = texte(p, "Durée relais 1 (ms)", 1, 6);
            this.textBox_inputRelay2 = texte(p, "Entrée relais 2", 1, 7);
            this.textBox_openRelayDelayInput2_ms = texte(p, "Durée relais 2 (ms)", 1, 8);
            this.checkBox_inputEtatRelay = caseACocher(p, "Etat relais", 1, 1);
        }

        /// <summary>
        /// Returns the COM box, and the delay and reader-ID boxes come back through out. All three
        /// are on row n, so n must match the header row layout, e.g. n = 2 gives y = 68.
        /// </summary>
        private TextBox relais(TabPage p, int n, out TextBox textBoxDelay_ms, out TextBox textBoxLecteurID)
        {
            libelle(p, "Relais " + n.ToString(), 5, ligne(n), 60);
            TextBox textBoxCom = new TextBox();
            placer(textBoxCom, p, null, 70, ligne(n), 65, 24);
            textBoxDelay_ms = new TextBox();
            placer(textBoxDelay_ms, p, null, 145, ligne(n), 65, 24);
            textBoxLecteurID = new TextBox();
            placer(textBoxLecteurID, p, null, 220, ligne(n), 65, 24);
            return textBoxCom;
        }

        /// <summary>
        /// COM combos for four serial readers on rows 0–3 on the left; their IDs plus the USB
        /// reader ID on rows 0–4 on the right.
        /// </summary>
        private void initSousPageLecteurs()
        {
            TabPage p = this.tabPageLecteurs;
            libelle(p, "Lecteur série 1 : port COM", 5, ligne(0), 190);
            this.comboBox_comNumberBadgeReaderSerial = comboCom(p, 200, ligne(0));
            libelle(p, "Lecteur série 2 : port COM", 5, ligne(1), 190);
            this.comboBox_comNumberBadgeReaderSerial2 = comboCom(p, 200, ligne(1));
            libelle(p, "Lecteur série 3 : port COM", 5, ligne(2), 190);
            this.comboBox_comNumberBadgeReaderSerial3 = comboCom(p, 200, ligne(2));
            libelle(p, "Lecteur série 4 : port COM", 5, ligne(3), 190);
            this.comboBox_comNumberBadgeReaderSerial4 = comboCom(p, 200, ligne(3));
            this.textBox_readerID_COM1 = texte(p, "Lecteur série 1 : ID", 1, 0);
            this.textBox_readerID_COM2 = texte(p, "Lecteur série 2 : ID", 1, 1);
            this.textBox_readerID_COM3 = texte(p, "Lecteur série 3 : ID", 1, 2);
            this.textBox_readerID_COM4 = texte(p, "Lecteur série 4 : ID", 1, 3);
            this.textBox_readerID_USB = texte(p, "Lecteur USB : ID", 1, 4);
        }

        private void initSousPageResa()
        {
            TabPage p = this.tabPageResa;
            this.checkBoxResaForNextRepas = caseACocher(p, "Réservation du prochain repas", 0, 0);
            this.checkBox_resaDeleteAllowedForNextDay = caseACocher(p, "Suppression permise pour le lendemain", 0, 1);
            this.checkBoxconfirmEachResa = caseACocher(p, "Confirmer chaque réservation", 0, 2);
            this.checkBoxcloseResaOnValidation = caseACocher(p, "Fermer à la validation", 0, 3);
            this.checkBoxPrestationChoisir = caseACocher(p, "Choisir la prestation", 0, 4);
            // IDs and labels are two separate ';'-separated lists in two boxes.
            libelle(p, "Prestations : ID (séparés par ';')", 5, ligne(5), 250);
            this.textBoxPrestationsID = new TextBox();
            placer(this.textBoxPrestationsID, p, null, 260, ligne(5), 300, 24);
            libelle(p, "Prestations : libellés (séparés par ';')", 5, ligne(6), 250);
            this.textBoxprestationsDes = new TextBox();
            placer(this.textBoxprestationsDes, p, null, 260, ligne(6), 300, 24);
        }

        /// <summary>
        /// The panel docks at the top and starts hidden. The text box docks Fill and is brought to
        /// front, so it is docked last and takes whatever space the panel leaves, the whole page
        /// while the panel is hidden.
        /// </summary>
        private void initSousPageFichier()
        {
            TabPage p = this.tabPageConfigDetail;
            this.panelOpenningFile = new Panel();
            this.panelOpenningFile.Dock = DockStyle.Top;
            this.panelOpenningFile.Height = 30;
            this.panelOpenningFile.Visible = false;
            libelle(this.panelOpenningFile, "Ouverture du fichier en cours ...", 5, 2, 400);
            p.Controls.Add(this.panelOpenningFile);

            this.textBoxXMLFile = new TextBox();
            this.textBoxXMLFile.Multiline = true;
            this.textBoxXMLFile.ScrollBars = ScrollBars.Both;
            this.textBoxXMLFile.WordWrap = false;
            this.textBoxXMLFile.Dock = DockStyle.Fill;
            p.Controls.Add(this.textBoxXMLFile);
            this.textBoxXMLFile.BringToFront();
        }

        #endregion

        #region onglets Autres et Test

        /// <summary>
        /// Two button columns at x 5 and x 270, one row every 50 px, with Fermer at the bottom
        /// right as on the other pages.
        /// </summary>
        private void initPageOthers()
        {
            TabPage p = this.tabPageOthers;
            this.buttonDoMAJFromFile = bouton(p, "Mise à jour du programme", 5, 5, new EventHandler(this.buttonDoMAJFromFile_Click));
            this.buttonMAJContinue = bouton(p, "Terminer la mise à jour", 5, 55, new EventHandler(this.buttonMAJContinue_Click));
            this.buttonLoadFiles = bouton(p, "Charger les fichiers du serveur", 5, 105, new EventHandler(this.buttonDoLoadFilesFromServeur_Click));
            this.buttonSendFile = bouton(p, "Envoyer un fichier au serveur", 5, 155, new EventHandler(this.buttonSendFile_Click));
            this.buttonLoadFichierBadges = bouton(p, "Charger le fichier des badges", 5, 205, new EventHandler(this.buttonLoadFichierBadges_Click));
            this.buttonDeleteIndividus = bouton(p, "Supprimer la liste des individus", 5, 255, new EventHandler(this.buttonDeleteIndividus_Click));

            this.buttonLoadPhotoFromFile = bouton(p, "Copier les photos d'un dossier", 270, 5, new EventHandler(this.buttonLoadPhotoFromFile_Click));
            this.buttonNPhotos = bouton(p, "Nombre de photos", 270, 55, new EventHandler(this.buttonNPhotos_Click));
            this.buttonDeleteAllPhotosWithoutIndividus = bouton(p, "Supprimer les photos sans individu", 270, 105, new EventHandler(this.buttonDeleteAllPhotosWithoutIndividus_Click));
            this.buttonDeleteAllPhotos = bouton(p, "Supprimer toutes les photos", 270, 155, new EventHandler(this.buttonDeleteAllPhotos_Click));
            this.buttonShowLog = bouton(p, "Voir le journal", 270, 205, new EventHandler(this.buttonShowLog_Click));
            this.button12 = bouton(p, "Effacer le journal", 270, 255, new EventHandler(this.buttonClearLog_Click));

            this.buttonCloseAutres = bouton(p, "Fermer", 540, 370, new EventHandler(this.button1_Click));
        }

        /// <summary>
        /// The checkbox is wired to Click, like the other boxes whose value is also set in code.
        /// </summary>
        private void initPageTest()
        {
            TabPage p = this.tabPageTest;
            this.buttonTest = bouton(p, "Test du matériel", 5, 5, new EventHandler(this.buttonTest_Click));
            this.buttonRestartMIVENIXServeur = bouton(p, "Redémarrer le serveur MIVENIX", 5, 55, new EventHandler(this.buttonRestartMIVENIXServeur_Click));
            this.checkBoxDisconnectAfterEachCall = new CheckBox();
            placer(this.checkBoxDisconnectAfterEachCall, p, "Déconnexion du serveur après chaque appel", 5, 110, 400, 30);
            this.checkBoxDisconnectAfterEachCall.Click += new EventHandler(this.checkBoxDisconnectAfterEachCall_Click);
            this.button1 = bouton(p, "Fermer", 540, 370, new EventHandler(this.button1_Click));
        }

        #endregion

        #region outils de placement

        /// <summary>
        /// Example: ligne(0) = 8, ligne(9) = 278.
        /// </summary>
        private static int ligne(int n)
        {
            return 8 + n * C_HauteurLigne;
        }

        private void placer(Control control, Control parent, string texte, int x, int y, int largeur, int hauteur)
        {
            // null leaves the control's current Text; "" sets it blank, as the empty information
            // labels do.
            if (texte != null)
                control.Text = texte;
            control.Location = new Point(x, y);
            control.Size = new Size(largeur, hauteur);
            parent.Controls.Add(control);
        }

        /// <summary>
        /// AutoScroll lets a sub-page whose rows exceed the tab area be scrolled. tabControlConfig
        /// must already exist.
        /// </summary>
        private TabPage sousPage(string texte)
        {
            TabPage page = new TabPage(texte);
            page.AutoScroll = true;
            this.tabControlConfig.TabPages.Add(page);
            return page;
        }

        private Label libelle(Control parent, string texte, int x, int y, int largeur)
        {
            Label label = new Label();
            // The 3-pixel offset centres a 22-high label on the 24-high inputs placed at the same
            // y.
            placer(label, parent, texte, x, y + 3, largeur, 22);
            return label;
        }

        /// <summary>
        /// Every button is 250×45; callers change Width where a row needs narrower ones.
        /// </summary>
        private Button bouton(Control parent, string texte, int x, int y, EventHandler click)
        {
            Button button = new Button();
            placer(button, parent, texte, x, y, 250, 45);
            button.Click += click;
            return button;
        }

        /// <summary>
        /// libellé et zone de saisie, colonne 0 ou 1, ligne n
        /// </summary>
        private TextBox texte(Control parent, string libelleTexte, int colonne, int n)
        {
            // Column 0 gives a label from 5 to 195 and a box from 200 to 280. Column 1 gives a
            // label from 300 to 470 and a box from 475 to 555.
            int x = colonne == 0 ? 5 : 300;
            libelle(parent, libelleTexte, x, ligne(n), colonne == 0 ? 190 : 170);
            TextBox textBox = new TextBox();
            placer(textBox, parent, null, colonne == 0 ? 200 : 475, ligne(n), 80, 24);
            return textBox;
        }

        private CheckBox caseACocher(Control parent, string texte, int colonne, int n)
        {
            CheckBox checkBox = new CheckBox();
            // 285 px wide, so a column-0 box ends at 290, before column 1 starts at 300.
            placer(checkBox, parent, texte, colonne == 0 ? 5 : 300, ligne(n), 285, 26);
            return checkBox;
        }

        private ComboBox comboCom(Control parent, int x, int y)
        {
            // Gets no items here.
            ComboBox combo = new ComboBox();
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            placer(combo, parent, null, x, y, 80, 24);
            return combo;
        }

        #endregion
    }
}
