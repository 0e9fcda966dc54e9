/*
 * Shows access-control results in a window that has its own background STA thread and message
 * loop. The static entry points turn the result into a DisplayClass. getDisplayForm creates the
 * window under a lock, either a DisplayForm or the full-screen DisplayForm2. displayAsynch then
 * hands the update to the window's thread with BeginInvoke. DisplayLabels owns the labels and the
 * photo and changes only the parts the DisplayClass flags. A Windows Forms timer puts the wait
 * message back after a result.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Affiche un résultat de contrôle d'accès reçu du serveur (duplication d'affichage, port 4556) :
    /// textes et couleurs donnés par DisplayClass, puis retour au message d'attente après config.displayMsgAccesDelay_ms.
    /// Les résultats arrivent du thread d'écoute TCP : la fenêtre a son propre thread et sa boucle de messages.
    /// </summary>
    public class DisplayForm : Form
    {
        /// <summary>
        /// Matches displayDisplayClass so BeginInvoke can call it on the window's thread.
        /// </summary>
        private delegate void DisplayDelegate(DisplayClass d);

        /// <summary>
        /// The one shared window, replaced when it has been disposed. It is written on the window
        /// thread and read under _lock once the creation event is signalled.
        /// </summary>
        private static DisplayForm _displayForm;
        private static readonly object _lock = new object();

        private DisplayLabels _labels;
        private System.Windows.Forms.Timer timerRetourAttente;

        /// <summary>
        /// pleinEcran matters only when the window is created; later calls reuse the existing
        /// window, whichever mode they ask for.
        /// </summary>
        public static void DisplayCheckAccesResultStatic(CheckAccesInfos v_checkAccesInfos)
        {
            display(DisplayClass.DisplayCheckAccesResult(v_checkAccesInfos), false);
        }

        protected static void display(DisplayClass d, bool pleinEcran)
        {
            getDisplayForm(pleinEcran).displayAsynch(d);
        }

        private static DisplayForm getDisplayForm(bool pleinEcran)
        {
            lock (_lock)
            {
                // A closed window is disposed, so the next result creates a new window and a new
                // thread.
                if (_displayForm == null || _displayForm.IsDisposed)
                {
                    // Lets the calling thread wait until the form and its handle exist, because
                    // BeginInvoke needs a handle.
                    ManualResetEvent created = new ManualResetEvent(false);
                    Thread thread = new Thread(delegate()
                    {
                        DisplayForm f;
                        if (pleinEcran)
                            f = new DisplayForm2();
                        else
                            f = new DisplayForm();
                        // Reading Handle creates the window handle on this thread. Its messages
                        // are then pumped here, and BeginInvoke from other threads works even
                        // before Run shows the form.
                        IntPtr handle = f.Handle;
                        _displayForm = f;
                        created.Set();
                        // Shows the form and pumps messages until it closes; the thread then ends.
                        Application.Run(f);
                    });
                    // A background thread, so the window does not keep the process alive.
                    thread.IsBackground = true;
                    // Windows Forms expects its UI threads to be single-threaded apartments.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    // The wait happens while _lock is held, so concurrent callers queue and then
                    // reuse the same window instead of creating a second one.
                    created.WaitOne();
                }
                return _displayForm;
            }
        }

        public DisplayForm()
            : this(false)
        {
        }

        protected DisplayForm(bool pleinEcran)
        {
            InitializeComponent();
            if (pleinEcran)
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.WindowState = FormWindowState.Maximized;
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this._labels = new DisplayLabels(this);

            this.timerRetourAttente = new System.Windows.Forms.Timer();
            this.timerRetourAttente.Tick += new EventHandler(this.timerRetourAttente_Tick);

            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 480);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Affichage";
            this.ResumeLayout(false);
        }

        private void displayAsynch(DisplayClass d)
        {
            // BeginInvoke returns without waiting, so the listening thread is not held by the UI,
            // and queued updates run in order.
            this.BeginInvoke(new DisplayDelegate(displayDisplayClass), new object[] { d });
        }

        private void displayDisplayClass(DisplayClass d)
        {
            _labels.display(d);

            // Stopping first cancels the countdown of an earlier result. With a delay of 3000 ms
            // and two results 2 s apart, the wait message comes back 3 s after the second one.
            timerRetourAttente.Enabled = false;
            // Only OK or error results start the timer; with a delay of 0 or less the result stays
            // on screen.
            if ((d.messageType == DisplayClass.MessageType.checkAccesResultOK || d.messageType == DisplayClass.MessageType.checkAccesResultError)
                && TouchPanelCongig.config.displayMsgAccesDelay_ms > 0)
            {
                timerRetourAttente.Interval = TouchPanelCongig.config.displayMsgAccesDelay_ms;
                timerRetourAttente.Enabled = true;
            }
            if (!this.Visible)
                this.Show();
            this.BringToFront();
        }

        private void timerRetourAttente_Tick(object sender, EventArgs e)
        {
            // Stopped so it fires once per result.
            timerRetourAttente.Enabled = false;
            displayDisplayClass(DisplayClass.DisplayWaitBadge());
        }
    }

    /// <summary>
    /// Même affichage en plein écran (terminal Windows CE)
    /// </summary>
    public class DisplayForm2 : DisplayForm
    {
        public DisplayForm2()
            : base(true)
        {
        }

        /// <summary>
        /// new hides the base method, so a call through DisplayForm2 asks for the full-screen
        /// window.
        /// </summary>
        public static new void DisplayCheckAccesResultStatic(CheckAccesInfos v_checkAccesInfos)
        {
            display(DisplayClass.DisplayCheckAccesResult(v_checkAccesInfos), true);
        }

        /// <summary>
        /// affiche un résultat fictif de code v_code (test de l'affichage)
        /// </summary>
        public static void DisplayCheckAccesResult_test(codeAcces v_code)
        {
            // A made-up result, used only to check how a given code is displayed.
            CheckAccesInfos ca = new CheckAccesInfos();
            ca.codeRetour = v_code;
            ca.message = "Test affichage";
            DisplayCheckAccesResultStatic(ca);
        }
    }

    /// <summary>
    /// Labels et photo d'un résultat (DisplayClass), ajoutés à la fenêtre : DisplayForm et TouchPanelClientForm
    /// </summary>
    internal class DisplayLabels
    {
        private Form _form;
        private Label labelMainMsg;
        private Label labelSecondMsg;
        private Label labelNomPrenom;
        private Label labelBadge;
        private Label labelDivision;
        private Label labelSolde;
        private Label labelCredit;
        private Label labelCompteur;
        private Label labelInfos;
        private PictureBox pictureBoxPhoto;

        /// <summary>
        /// Each label is added, then brought to front; docking runs from the back of the z-order.
        /// The first label, labelMainMsg, therefore ends up on top and each later one sits below
        /// it. The picture box, added last without BringToFront, docks first and takes the full
        /// left edge.
        /// </summary>
        public DisplayLabels(Form v_form)
        {
            _form = v_form;
            this.labelMainMsg = addLabel(30F, FontStyle.Bold, 60);
            this.labelSecondMsg = addLabel(20F, FontStyle.Regular, 40);
            this.labelNomPrenom = addLabel(26F, FontStyle.Bold, 50);
            this.labelBadge = addLabel(14F, FontStyle.Regular, 28);
            this.labelDivision = addLabel(14F, FontStyle.Regular, 28);
            this.labelSolde = addLabel(18F, FontStyle.Regular, 34);
            this.labelCredit = addLabel(18F, FontStyle.Regular, 34);
            this.labelCompteur = addLabel(18F, FontStyle.Bold, 34);
            this.labelInfos = addLabel(12F, FontStyle.Regular, 40);

            this.pictureBoxPhoto = new PictureBox();
            this.pictureBoxPhoto.Dock = DockStyle.Left;
            this.pictureBoxPhoto.Width = 240;
            this.pictureBoxPhoto.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBoxPhoto.Visible = false;
            _form.Controls.Add(this.pictureBoxPhoto);
        }

        /// <summary>
        /// ajoute un label ancré en haut, sous ceux déjà ajoutés
        /// </summary>
        private Label addLabel(float taille, FontStyle style, int hauteur)
        {
            Label label = new Label();
            label.Font = new Font("Tahoma", taille, style);
            label.Dock = DockStyle.Top;
            label.Height = hauteur;
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.ForeColor = ClientMIVENIXCommon.ColorConfig.textFormMain;
            _form.Controls.Add(label);
            label.BringToFront();
            return label;
        }

        /// <summary>
        /// affiche les parties de d marquées à changer
        /// </summary>
        public void display(DisplayClass d)
        {
            // A null photo hides the picture box, which frees the left edge for the labels.
            if (d.changeIndividu)
            {
                labelNomPrenom.Text = d.nomprenom;
                labelBadge.Text = d.badge;
                // The division stays blank unless showDivision is set in the configuration.
                labelDivision.Text = TouchPanelCongig.config.showDivision ? d.division : "";
                pictureBoxPhoto.Image = d.photo;
                pictureBoxPhoto.Visible = d.photo != null;
            }
            if (d.changeMainMessage)
            {
                labelMainMsg.Text = d.mainMsg;
                labelMainMsg.ForeColor = d.msgColor;
                // Only the docking side changes; the order among the labels docked at the top
                // stays the same.
                labelMainMsg.Dock = d.mainMsgOnBottom ? DockStyle.Bottom : DockStyle.Top;
            }
            if (d.changeAccesMsg)
            {
                labelSecondMsg.Text = d.secondMsg;
                labelSecondMsg.ForeColor = d.msgColor;
            }
            // Parts whose flag is false keep their earlier text, e.g. the balance shown stays
            // until a result with changeCredit replaces it.
            if (d.changeCredit)
            {
                labelSolde.Text = d.solde;
                labelSolde.ForeColor = d.soldeColor;
                labelCredit.Text = d.credit;
            }
            if (d.changeCompteur)
                labelCompteur.Text = d.compteur;
            if (d.changeInfo)
                labelInfos.Text = d.infos;
        }
    }
}
