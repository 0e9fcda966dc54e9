/*
 * Shows the pre-encashment panel for one badged individual and lets them record a cheque deposit.
 * displayEncaisse shows the cheque button only when access is authorised, updates the cheque
 * counter and arms a one-shot timer that ends the session. A click on the button stops that timer,
 * asks for an amount and a confirmation, then has the client save an Encaissement, open the relay
 * and refresh the counter. Both the timer and the click finish through endIndividu, which hides
 * the button and calls the client's endPreEncaissement. The timer callback runs off the UI thread,
 * so visibility and text changes go through BeginInvoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIVENIX;
using QUAMERA;

namespace TouchPanel
{
    public class PreEncaissementControl : System.Windows.Forms.UserControl
    {
        private TouchPanelClientBornePreEncaissement _touchPanelClientEnc;
        /// <summary>
        /// Last balance info received; buttonEncaisse_Click reads its ID and isForfait flag when
        /// building the Encaissement.
        /// </summary>
        private IndivInfoSolde _soldesIndiv;
        private System.Threading.Timer _timerResetAffichage;
        private SoundTC _soundTC;

        private System.Windows.Forms.Label labelPreEncaissement;
        private System.Windows.Forms.Button buttonEncaisse;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelCompteurs;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public PreEncaissementControl(TouchPanelClientBornePreEncaissement tcClient)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            _touchPanelClientEnc = tcClient;
        }


        public void displayEncaisse(IndivInfoSolde soldesIndiv)
        {
            _soldesIndiv = soldesIndiv;
            setControlVisibleSynch(buttonEncaisse, _soldesIndiv.codeRetour == codeAcces.Passage_Autorise); // affiche le btnEncaisse seuelemnt si l'accès est l'autorisé
            // A negative count leaves the label as it was, initially "....".
            if (soldesIndiv.NPreEncaissement >= 0)
                displayCompteur(soldesIndiv.NPreEncaissement);
            startTimerResetAffichage(_soldesIndiv.codeRetour == codeAcces.Passage_Autorise);
        }


        /// <summary>
        /// An authorised individual keeps the panel for displaySoldesIndividu_ms; anyone else sees
        /// it only for displayMsgAccesDelay_ms.
        /// </summary>
        private void startTimerResetAffichage(bool encaisseAutorized)
        {
            int timeToDisplay = TouchPanelCongig.config.displayMsgAccesDelay_ms;  // temps d'affichage avant le reset de l'ecran
            if (encaisseAutorized)
                timeToDisplay = TouchPanelCongig.config.displaySoldesIndividu_ms; // si on affiche le panneau end on affiche un peu plus longtemps
            // The timer is created once and rescheduled with Change afterwards; a period of -1
            // makes it fire a single time.
            if (_timerResetAffichage == null)
                _timerResetAffichage = new System.Threading.Timer(new System.Threading.TimerCallback(endIndividu), null, timeToDisplay, -1);  // reset affichage apres un delai
            else
                _timerResetAffichage.Change(timeToDisplay, -1);
        }

        /// <summary>
        /// arrete le timer de reset affichage
        /// </summary>
        public void stopTimerResetAffichage()
        {
            // Disables the timer without disposing it, so startTimerResetAffichage can rearm it
            // for the next individual.
            if (_timerResetAffichage != null)
                _timerResetAffichage.Change(-1, -1);
        }


        private void buttonEncaisse_Click(object sender, EventArgs e)
        {
            // The timer is stopped first so the panel is not reset while the amount and
            // confirmation dialogs are open.
            stopTimerResetAffichage();
            _touchPanelClientEnc.waitUserResponse();
            double montant = 0;
            // The amount comes back through the ref argument; only DialogResult.OK goes on to the
            // confirmation.
            if (GetMontantForm.GetMontant(ref montant) == DialogResult.OK)
            {
                if (montant != 0)   // "0" pour annuler sans opérer l'encaissement
                {
                    if( MessageForm.Confirm("Confirmez vous la dépose d'un chèque de : " + montant.ToString() + " €\r\n\r\n (Si oui, déposez le chèque dans la boîte)",20000))
                    {
                        Encaissement encaissement = new Encaissement();
                        encaissement.individu = _soldesIndiv.ID;
                        // GetMontant works on a double, so the value is converted to decimal for
                        // storage; for example 12.5 becomes 12.5m.
                        encaissement.montant = (decimal)montant;
                        encaissement.mode = Encaissement.Mode.cheque;  // seul mode autorisé pour pre-encaissement
                        encaissement.service = Service.C_Restauration;
                        if (_soldesIndiv.isForfait)
                            encaissement.sous_service = 1;  // carte température forfait
                        else
                            encaissement.sous_service = 2;  // carte température prepaye
                        // Any exception from the save is shown and then swallowed, so the session
                        // is still closed by endIndividu afterwards.
                        try
                        {
                            if (this._touchPanelClientEnc.savePreEncaissement(encaissement))
                            {
                                playVoixDeposeCheque();
                                MessageForm.ShowFlash("Pré-encaissement de " + encaissement.montant.ToString() + " euros enregistré", 3000);
                                _touchPanelClientEnc.openRelay();
                                // The new count is read from the client rather than from
                                // _soldesIndiv, whose NPreEncaissement dates from before this
                                // save.
                                displayCompteur(_touchPanelClientEnc.NPreEncaissement);
                            }
                            else
                                MessageForm.ShowAlarm("Impossible de pré-encaisser le chèque", 4000);
                        }
                        catch (Exception ex)
                        {
                            MessageForm.Show("Erreur : " + ex.Message);
                        }
                    }
                }
            }
            // attend le retour utilisateur (trooooop long)
            endIndividu(null);
            this.ParentForm.Focus(); // sous Mono sans gestionnaire de fenêtres, le bouton caché garderait le focus clavier (lecteur de badge)
        }


        /// <summary>
        /// affiche le compteur de chèques
        /// </summary>
        /// <param name="cpt"></param>
        public void displayCompteur(int cpt)
        {
            // Goes through displayText, so it can be called from a non-UI thread.
            displayText(labelCompteurs, cpt.ToString());
        }


        #region multi-thread



        /// <summary>
        /// Re-posts itself through BeginInvoke when called off the UI thread, for example from
        /// endIndividu run by the timer.
        /// </summary>
        private void setControlVisibleSynch(Control sender, bool value)
        {
            if (this.InvokeRequired) // sous Mono, un bouton jamais affiché n'a pas de handle : il serait créé sur le thread appelant
                sender.BeginInvoke(new visibleDelegate(setControlVisibleSynch), new Object[] { sender, value });
            else
                sender.Visible = value;
        }

        private delegate void visibleDelegate(Control sender, bool val);

        private delegate void SetTextDelegate(Control sender, string text);

        private void displayText(Control sender, string text)
        {
            // A null control is ignored.
            if (sender == null) return;
            // Any exception from the text update or from BeginInvoke is ignored, so a label update
            // never interrupts the caller.
            try
            {
                if (sender.InvokeRequired)
                    sender.BeginInvoke(new SetTextDelegate(displayText), new Object[] { sender, text });
                else
                {
                    sender.Text = text;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// desactive le bloc d'affichage de l'individu
        /// </summary>
        /// <param name="state"></param>
        private void endIndividu(object state)
        {
            // Runs either on a thread-pool thread from the timer, with a null state, or on the UI
            // thread at the end of a click.
            setControlVisibleSynch(this.buttonEncaisse, false);
            _touchPanelClientEnc.endPreEncaissement();
        }

        #endregion
        #region sons

        protected void playVoixDeposeCheque()
        {
            try
            {
                // The SoundTC instance is created on first use and then reused; a sound failure is
                // swallowed so the confirmation message and the relay opening still happen.
                if (_soundTC == null)
                    _soundTC = new SoundTC();
                _soundTC.playVoixDeposeCheque();
            }
            catch { }
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Designer components are released only on an explicit Dispose, not from the
            // finaliser.
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelPreEncaissement = new System.Windows.Forms.Label();
            this.buttonEncaisse = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelCompteurs = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelPreEncaissement
            // 
            this.labelPreEncaissement.Font = new System.Drawing.Font("Tahoma", 28F, System.Drawing.FontStyle.Italic);
            this.labelPreEncaissement.ForeColor = System.Drawing.Color.White;
            this.labelPreEncaissement.Location = new System.Drawing.Point(140, 59);
            this.labelPreEncaissement.Name = "labelPreEncaissement";
            this.labelPreEncaissement.Size = new System.Drawing.Size(492, 42);
            this.labelPreEncaissement.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // buttonEncaisse
            // 
            this.buttonEncaisse.Font = new System.Drawing.Font("Tahoma", 16F);
            this.buttonEncaisse.Location = new System.Drawing.Point(284, 3);
            this.buttonEncaisse.Name = "buttonEncaisse";
            this.buttonEncaisse.Size = new System.Drawing.Size(240, 43);
            this.buttonEncaisse.TabIndex = 2;
            this.buttonEncaisse.Text = "Encaisser un chèque";
            this.buttonEncaisse.Visible = false;
            this.buttonEncaisse.Click += new System.EventHandler(this.buttonEncaisse_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("Tahoma", 14F);
            this.buttonCancel.Location = new System.Drawing.Point(63, 81);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(54, 20);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Annuler";
            this.buttonCancel.Visible = false;
            // 
            // labelCompteurs
            // 
            this.labelCompteurs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCompteurs.Font = new System.Drawing.Font("Tahoma", 16F);
            this.labelCompteurs.ForeColor = System.Drawing.Color.Gray;
            this.labelCompteurs.Location = new System.Drawing.Point(730, 90);
            this.labelCompteurs.Name = "labelCompteurs";
            this.labelCompteurs.Size = new System.Drawing.Size(67, 34);
            this.labelCompteurs.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labelCompteurs.Text = "....";
            // 
            // PreEncaissementControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(46)), ((System.Byte)(57)), ((System.Byte)(117)));
            this.Controls.Add(this.labelCompteurs);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonEncaisse);
            this.Controls.Add(this.labelPreEncaissement);
            this.Name = "PreEncaissementControl";
            this.Size = new System.Drawing.Size(800, 124);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
