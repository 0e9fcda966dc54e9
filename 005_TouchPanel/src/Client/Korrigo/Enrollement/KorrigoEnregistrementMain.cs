/*
 * A kiosk window that walks a student through linking a KorriGo card to their account. The steps
 * are: wait for the school card, show the identified person for confirmation, wait for the KorriGo
 * card, then show a success or error screen. Each step only toggles label and panel visibility and
 * text, through helpers that marshal onto the UI thread, so the display methods can be called from
 * a thread other than the form's. Progress is recorded in _tcObject.enrollement.state and
 * _tcObject.setState. One timer, whose Tick is the cancel handler, sends any timed screen back to
 * the first step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using MIVENIX;
using QUAMERA;

namespace TouchPanel
{
    public class KorrigoEnregistrementMain : Form
    {
        // Delegate used to display a text in a control from another thread
        private delegate void SetTextDelegate(Control sender, string text);
        //
        // Delegate used to manage a control visibility from another thread
        private delegate void visibleDelegate(Control sender, bool val);
            
        // delegate used to start the timeout counter from an event not synchronized with this window
        private delegate void timeoutDelegate(int intervalms);
        
        private delegate void timeOutStopdelegate();

        /// <summary>
        /// Shared client object; its enrollement is created lazily by displayWaitbadge, and the
        /// other display methods dereference it, so displayWaitbadge must have run first (create
        /// does this).
        /// </summary>
        private TouchPanelClientObject _tcObject;
        /// <summary>
        /// Set by create and cleared on Closed; only the most recently created window is reachable
        /// here.
        /// </summary>
        public static KorrigoEnregistrementMain mainForm;

        /// <summary>
        /// Countdown for the confirmation, error and success screens before they fall back to the
        /// welcome screen.
        /// </summary>
        const int timeoutAfficherfenêtre_ms = 8000;
        /// <summary>
        /// Countdown while waiting for the KorriGo card; also the timer's initial Interval.
        /// </summary>
        const int timeoutDeposeCarteKorrigo_ms = 10000;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelMain;
        private System.Windows.Forms.Label labelPasserMsgMilieu;
        private System.Windows.Forms.PictureBox ImagePasserbadge;
        private System.Windows.Forms.Label labelConfirmMain;
        private System.Windows.Forms.Label labelConfirmDetail;
        private System.Windows.Forms.PictureBox pictureBoxCancel;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.PictureBox pictureBoxOK;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Panel panelCancel;
        private System.Windows.Forms.Panel panelOK;
        private System.Windows.Forms.Timer timerTimeout;
        private System.Windows.Forms.Panel panelFlechePassbadge;
        /// <summary>
        /// Shown only when QUAMERADebug.executionFromEDI is true; while checked, timeOutStart
        /// leaves the timer off.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxNoTimeOutDebug;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every control starts visible here; displayWaitbadge then picks what shows. The timer's
        /// Tick is wired to buttonCancel_Click, so expiry behaves exactly like pressing Annuler.
        /// KeyPreview lets the form see keys before its child controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelMain = new System.Windows.Forms.Label();
            this.labelPasserMsgMilieu = new System.Windows.Forms.Label();
            this.ImagePasserbadge = new System.Windows.Forms.PictureBox();
            this.labelConfirmMain = new System.Windows.Forms.Label();
            this.labelConfirmDetail = new System.Windows.Forms.Label();
            this.pictureBoxCancel = new System.Windows.Forms.PictureBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.pictureBoxOK = new System.Windows.Forms.PictureBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.panelCancel = new System.Windows.Forms.Panel();
            this.panelOK = new System.Windows.Forms.Panel();
            this.timerTimeout = new System.Windows.Forms.Timer();
            this.panelFlechePassbadge = new System.Windows.Forms.Panel();
            this.checkBoxNoTimeOutDebug = new System.Windows.Forms.CheckBox();
            this.panelCancel.SuspendLayout();
            this.panelOK.SuspendLayout();
            this.panelFlechePassbadge.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelMain
            // 
            this.labelMain.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.labelMain.Font = new System.Drawing.Font("Tahoma", 26F, System.Drawing.FontStyle.Underline);
            this.labelMain.ForeColor = System.Drawing.Color.White;
            this.labelMain.Location = new System.Drawing.Point(3, 11);
            this.labelMain.Name = "labelMain";
            this.labelMain.Size = new System.Drawing.Size(792, 73);
            this.labelMain.Text = "Enregistrement carte jeune Korrigo";
            this.labelMain.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelPasserMsgMilieu
            // 
            this.labelPasserMsgMilieu.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.labelPasserMsgMilieu.Font = new System.Drawing.Font("Tahoma", 26F, System.Drawing.FontStyle.Regular);
            this.labelPasserMsgMilieu.ForeColor = System.Drawing.Color.White;
            this.labelPasserMsgMilieu.Location = new System.Drawing.Point(27, 140);
            this.labelPasserMsgMilieu.Name = "labelPasserMsgMilieu";
            this.labelPasserMsgMilieu.Size = new System.Drawing.Size(747, 93);
            this.labelPasserMsgMilieu.Text = "Passer votre carte lycéen pour vous identifier";
            this.labelPasserMsgMilieu.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ImagePasserbadge
            // 
            this.ImagePasserbadge.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ImagePasserbadge.BackColor = System.Drawing.Color.Transparent;
            this.ImagePasserbadge.Image = new System.Drawing.Bitmap(111, 101);
            this.ImagePasserbadge.Location = new System.Drawing.Point(7, 5);
            this.ImagePasserbadge.Name = "ImagePasserbadge";
            this.ImagePasserbadge.Size = new System.Drawing.Size(111, 101);
            this.ImagePasserbadge.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // labelConfirmMain
            // 
            this.labelConfirmMain.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.labelConfirmMain.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular);
            this.labelConfirmMain.ForeColor = System.Drawing.Color.White;
            this.labelConfirmMain.Location = new System.Drawing.Point(23, 97);
            this.labelConfirmMain.Name = "labelConfirmMain";
            this.labelConfirmMain.Size = new System.Drawing.Size(745, 203);
            this.labelConfirmMain.Text = "Vous allez enregistrer votre carte KorriGo pour l’utiliser au sein de votre lycée (self, accès). " +
                "Elle remplacera votre carte Lycée.";
            this.labelConfirmMain.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labelConfirmDetail
            // 
            this.labelConfirmDetail.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.labelConfirmDetail.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
            this.labelConfirmDetail.ForeColor = System.Drawing.Color.White;
            this.labelConfirmDetail.Location = new System.Drawing.Point(6, 245);
            this.labelConfirmDetail.Name = "labelConfirmDetail";
            this.labelConfirmDetail.Size = new System.Drawing.Size(792, 69);
            this.labelConfirmDetail.Text = "!!! Votre carte Lycée sera bloquée. Merci de la conserver, elle pourra vous être " +
                "demandée.";
            this.labelConfirmDetail.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pictureBoxCancel
            // 
            this.pictureBoxCancel.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.pictureBoxCancel.Image = new System.Drawing.Bitmap(62, 71);
            this.pictureBoxCancel.Location = new System.Drawing.Point(157, 5);
            this.pictureBoxCancel.Name = "pictureBoxCancel";
            this.pictureBoxCancel.Size = new System.Drawing.Size(62, 71);
            this.pictureBoxCancel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("Tahoma", 20F, System.Drawing.FontStyle.Regular);
            this.buttonCancel.Location = new System.Drawing.Point(1, 5);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(156, 72);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Annuler";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // pictureBoxOK
            // 
            this.pictureBoxOK.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.pictureBoxOK.Image = new System.Drawing.Bitmap(59, 70);
            this.pictureBoxOK.Location = new System.Drawing.Point(233, 4);
            this.pictureBoxOK.Name = "pictureBoxOK";
            this.pictureBoxOK.Size = new System.Drawing.Size(59, 70);
            this.pictureBoxOK.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // buttonOK
            // 
            this.buttonOK.Font = new System.Drawing.Font("Tahoma", 20F, System.Drawing.FontStyle.Regular);
            this.buttonOK.Location = new System.Drawing.Point(5, 4);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(230, 71);
            this.buttonOK.TabIndex = 11;
            this.buttonOK.Text = "Je suis d\'accord";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // panelCancel
            // 
            this.panelCancel.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.panelCancel.Controls.Add(this.buttonCancel);
            this.panelCancel.Controls.Add(this.pictureBoxCancel);
            this.panelCancel.Location = new System.Drawing.Point(22, 361);
            this.panelCancel.Name = "panelCancel";
            this.panelCancel.Size = new System.Drawing.Size(225, 77);
            // 
            // panelOK
            // 
            this.panelOK.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.panelOK.Controls.Add(this.pictureBoxOK);
            this.panelOK.Controls.Add(this.buttonOK);
            this.panelOK.Location = new System.Drawing.Point(482, 360);
            this.panelOK.Name = "panelOK";
            this.panelOK.Size = new System.Drawing.Size(303, 80);
            // 
            // timerTimeout
            // 
            this.timerTimeout.Interval = timeoutDeposeCarteKorrigo_ms;
            this.timerTimeout.Tick += new System.EventHandler(this.buttonCancel_Click);
            // 
            // panelFlechePassbadge
            // 
            this.panelFlechePassbadge.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.panelFlechePassbadge.Controls.Add(this.ImagePasserbadge);
            this.panelFlechePassbadge.Location = new System.Drawing.Point(312, 330);
            this.panelFlechePassbadge.Name = "panelFlechePassbadge";
            this.panelFlechePassbadge.Size = new System.Drawing.Size(125, 110);
            // 
            // checkBoxNoTimeOutDebug
            // 
            this.checkBoxNoTimeOutDebug.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.checkBoxNoTimeOutDebug.ForeColor = System.Drawing.Color.White;
            this.checkBoxNoTimeOutDebug.Location = new System.Drawing.Point(45, 324);
            this.checkBoxNoTimeOutDebug.Name = "checkBoxNoTimeOutDebug";
            this.checkBoxNoTimeOutDebug.Size = new System.Drawing.Size(196, 20);
            this.checkBoxNoTimeOutDebug.TabIndex = 9;
            this.checkBoxNoTimeOutDebug.Text = "pas de timeout";
            this.checkBoxNoTimeOutDebug.CheckStateChanged += new System.EventHandler(this.checkBoxNoTimeOutDebug_CheckStateChanged);
            // 
            // KorrigoEnregistrementMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(46, 57, 117);
            this.ClientSize = new System.Drawing.Size(798, 455);
            this.ControlBox = false;
            this.Controls.Add(this.checkBoxNoTimeOutDebug);
            this.Controls.Add(this.panelFlechePassbadge);
            this.Controls.Add(this.panelOK);
            this.Controls.Add(this.labelPasserMsgMilieu);
            this.Controls.Add(this.panelCancel);
            this.Controls.Add(this.labelConfirmDetail);
            this.Controls.Add(this.labelConfirmMain);
            this.Controls.Add(this.labelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KorrigoEnregistrementMain";
            this.Text = "KorrigoEnregistrementMain";
            this.Closed += new System.EventHandler(this.KorrigoEnregistrementMain_Closed);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KorrigoEnregistrementMain_KeyPress);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KorrigoEnregistrementMain_KeyDown);
            this.panelCancel.ResumeLayout(false);
            this.panelOK.ResumeLayout(false);
            this.panelFlechePassbadge.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Construction must precede displayWaitbadge because the constructor stores the client
        /// object that displayWaitbadge uses.
        /// </summary>
        public static void create(TouchPanelClientObject tcObject)
        {
            mainForm = new KorrigoEnregistrementMain(tcObject);
            mainForm.Show();
            mainForm.BringToFront();
            mainForm.displayWaitbadge();
        }

        public KorrigoEnregistrementMain(TouchPanelClientObject tcObject)
        {
            InitializeComponent();
            _tcObject = tcObject;
            checkBoxNoTimeOutDebug.Visible = QUAMERA.QUAMERADebug.executionFromEDI;
        }


       /// <summary>
       /// Forwards keys to the main client form so its keyboard handling still works while this
       /// window has focus; needs TouchPanelClientForm.mainForm to be non-null.
       /// </summary>
       private void KorrigoEnregistrementMain_KeyPress(object sender, KeyPressEventArgs e)
        {
            TouchPanelClientForm.mainForm.TouchPanelClientForm_KeyPress(sender, e);
        }

        private void KorrigoEnregistrementMain_KeyDown(object sender, KeyEventArgs e)
        {
            TouchPanelClientForm.mainForm.TouchPanelClientForm_KeyDown(sender, e);
        }

        /// <summary>
        /// When called off the UI thread, it re-posts itself asynchronously and returns. Disabling
        /// first makes every call restart the countdown from zero: calling with 8000 while a 10000
        /// countdown runs stops it, sets 8000 and starts fresh.
        /// </summary>
        private void timeOutStart(int intervalms)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new timeoutDelegate(timeOutStart), new object[] { intervalms });
                return;
            }
            timerTimeout.Enabled = false; 
            if (!checkBoxNoTimeOutDebug.Checked)
            {
                timerTimeout.Interval = intervalms;
                timerTimeout.Enabled = true;
            }
        }

        /// <summary>
        /// Same thread marshalling as timeOutStart, without waiting for the stop to take effect.
        /// </summary>
        private void timeOutStop()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new timeOutStopdelegate(timeOutStop));
                return;
            }
            timerTimeout.Enabled = false;
        }



        /// <summary>
        /// Resets to the first step: state acceuil, client waiting for a badge, only the prompt and
        /// the badge arrow shown.
        /// </summary>
        public void displayWaitbadge()
        {
            if (_tcObject.enrollement == null) _tcObject.enrollement = new Enrollement();
            
            _tcObject.enrollement.state = Enrollement.State.acceuil;

            _tcObject.setState(TouchPanelClientObject.State.waitingBadge);
            displayTextSynch(labelPasserMsgMilieu, "Passer votre carte lycéen pour vous identifier");
            setControlVisibleSynch(labelPasserMsgMilieu, true);
            displayTextSynch(labelMain, "Enregistrement carte jeune Korrigo");
            setControlVisibleSynch(labelConfirmDetail, false);
            setControlVisibleSynch(labelConfirmMain, false);
            setControlVisibleSynch(panelCancel, false);
            setControlVisibleSynch(panelOK, false);
            setControlVisibleSynch(panelFlechePassbadge, true);
            // The welcome screen has no countdown, which is also why the checkbox handler does not
            // re-enable the timer in acceuil.
            timerTimeout.Enabled = false;
        }

        /// <summary>
        /// Restores the OK text because the error and success screens replace it with "Terminer",
        /// and buttonOK_Click branches on that text.
        /// </summary>
        public void displayIndividu(MIVENIX.IndivInfoBase indivInfos)
        {
            _tcObject.enrollement.state = Enrollement.State.waitConfirmation;
            setControlVisibleSynch(labelPasserMsgMilieu, false);

            this.displayTextSynch(labelMain, indivInfos.NomPrenom);
            setControlVisibleSynch(labelMain, true);
            setControlVisibleSynch(labelConfirmDetail, true);
            displayTextSynch(labelConfirmMain, "Vous allez enregistrer votre carte KorriGo pour l’utiliser au sein de votre lycée (self, accès). " + QUAMERAFunctions.newLine() + "Elle remplacera votre carte Lycée.");
            setControlVisibleSynch(labelConfirmMain, true);
            setControlVisibleSynch(panelCancel, true);
            setControlVisibleSynch(panelOK, true);
            displayTextSynch(buttonOK, "Je suis d\'accord");
            setControlVisibleSynch(panelFlechePassbadge, false);
            timeOutStart(timeoutAfficherfenêtre_ms);

        }

        /// <summary>
        /// Leaves enrollement.state unchanged. It hides Annuler so only "Terminer" remains, and it
        /// clears the name line when indivInfos is null.
        /// </summary>
        internal void displayMessageErreur(string msg, MIVENIX.IndivInfoBase indivInfos)
        {
            setControlVisibleSynch(panelCancel, false);
            setControlVisibleSynch(panelFlechePassbadge, false);
            setControlVisibleSynch(labelConfirmDetail, false);
            setControlVisibleSynch(labelConfirmMain, false);
            if (indivInfos != null)
            {
                setControlVisibleSynch(labelMain, true);
                displayTextSynch(labelMain, indivInfos.NomPrenom);
            }
            else displayTextSynch(labelMain, "");
            
            displayTextSynch(labelPasserMsgMilieu, msg);
            displayTextSynch(buttonOK, "Terminer");
            setControlVisibleSynch(panelOK, true);
            setControlVisibleSynch(labelPasserMsgMilieu, true);
            timeOutStart(timeoutAfficherfenêtre_ms);
        }

        /// <summary>
        /// Reached from OK on the confirmation screen; the client goes back to waitingBadge so the
        /// next card read is taken as the KorriGo card to save, with only Annuler offered for 10 s.
        /// </summary>
        private void displayEnregistrerBadge()
        {
            _tcObject.enrollement.state = Enrollement.State.waitBadgeToSave;

            _tcObject.setState(TouchPanelClientObject.State.waitingBadge);
            this.displayTextSynch(labelPasserMsgMilieu, "Déposer votre carte KorriGo sur le lecteur");
            setControlVisibleSynch(panelOK, false);
            setControlVisibleSynch(panelCancel, true);
            setControlVisibleSynch(labelConfirmDetail, false);
            setControlVisibleSynch(labelConfirmMain, false);
            setControlVisibleSynch(panelFlechePassbadge, true);
            setControlVisibleSynch(labelPasserMsgMilieu, true);
            timeOutStart(timeoutDeposeCarteKorrigo_ms);
        }

        /// <summary>
        /// Success screen; OK reads "Terminer", so pressing it or letting 8 s pass returns to the
        /// welcome screen.
        /// </summary>
        internal void DisplayBadgeEnroller(Enrollement enrollement)
        {
            setControlVisibleSynch(panelCancel, false);
            setControlVisibleSynch(panelFlechePassbadge, false);
            setControlVisibleSynch(labelConfirmDetail, false);
            setControlVisibleSynch(labelPasserMsgMilieu, false);
            this.displayTextSynch(labelConfirmMain, "Merci de votre inscription !" + QUAMERAFunctions.newLine() + "Votre carte Korrigo est désormais associée à votre compte."
                + QUAMERAFunctions.newLine() + "Votre carte Lycée est désactivée. Merci de la conserver");
            this.displayTextSynch(buttonOK, "Terminer");
            setControlVisibleSynch(labelConfirmMain, true);
            setControlVisibleSynch(panelOK, true);
            timeOutStart(timeoutAfficherfenêtre_ms);
        }

        // change control visibity in UI thread
        //
        private void setControlVisibleSynch(Control sender, bool value)
        {
            // BeginInvoke posts the change and returns without waiting for the UI thread.
            if (sender.InvokeRequired)
            {
                sender.BeginInvoke(new visibleDelegate(setControlVisibleSynch), new object[] { sender, value });
                return;
            }
            sender.Visible = value;
        }

        private void displayTextSynch(Control sender, string text)
        {
            // Invoke, unlike the visibility helper, blocks until the UI thread has set the text.
            if (sender.InvokeRequired)
            {
                sender.Invoke(new SetTextDelegate(displayTextSynch), new object[] { sender, text });
                return;
            }
            sender.Text = text;
        }

        /// <summary>
        /// Shared by the Annuler button and the timer Tick; it stops the countdown before resetting
        /// so no stale tick fires on the welcome screen.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            timeOutStop();
            displayWaitbadge();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // "Terminer" is set only by the error and success screens, so this text test is how OK
            // tells finishing apart from confirming; changing that caption changes the flow.
            if (buttonOK.Text == "Terminer")
            {
                buttonCancel_Click(null, null);
                return;
            }

            displayEnregistrerBadge();
        }


        private void KorrigoEnregistrementMain_Closed(object sender, EventArgs e)
        {
            // Drops the static reference so nothing keeps pointing at a closed window.
            mainForm = null;
        }

        private void checkBoxNoTimeOutDebug_CheckStateChanged(object sender, EventArgs e)
        {
            // Unchecking resumes the timer with whatever Interval was last set, starting a new
            // countdown, except on the welcome screen where no timeout applies.
            if (!checkBoxNoTimeOutDebug.Checked)
            {
                if (_tcObject.enrollement.state != Enrollement.State.acceuil)
                {
                    timerTimeout.Enabled = true;
                }
            }
        }

    }
}
