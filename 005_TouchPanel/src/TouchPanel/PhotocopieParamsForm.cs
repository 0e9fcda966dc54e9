/*
 * Dialog that edits a PhotocopieParams object in place. The constructor copies the values into the
 * controls. OK parses every number first, and only when all of them parse does it write every
 * field back and close with DialogResult.OK. Closing without OK leaves the object untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QUAMERA;
using MIVENIX;
using TouchPanel;

namespace QUAMERADialog
{
    /// <summary>
    /// Saisie des paramètres du module photocopie (fichier photocopie.ini, enregistré avec la configuration)
    /// </summary>
    public class PhotocopieParamsForm : Form
    {
        /// <summary>
        /// The caller's object, modified directly, and only in buttonOK_Click.
        /// </summary>
        private PhotocopieParams _params;

        private CheckBox checkBoxHaveCouleur;
        private TextBox textBoxReaderIDNoirBlanc;
        private TextBox textBoxReaderIDCouleur;
        private TextBox textBoxMaxPhotoBySession;
        private TextBox textBoxCloseDelay_sec;
        private TextBox textBoxPhidgetInitComNumberRelay;
        private TextBox textBoxPhidgetDllDir;
        private Button buttonOK;
        private Button buttonAnnuler;

        public PhotocopieParamsForm(PhotocopieParams v_params)
        {
            _params = v_params;
            InitializeComponent();

            checkBoxHaveCouleur.Checked = _params.haveCouleur;
            textBoxReaderIDNoirBlanc.Text = _params.readerIDNoirBlanc.ToString();
            textBoxReaderIDCouleur.Text = _params.readerIDCouleur.ToString();
            textBoxMaxPhotoBySession.Text = _params.maxPhotoBySession.ToString();
            textBoxCloseDelay_sec.Text = _params.closeDelay_sec.ToString();
            textBoxPhidgetInitComNumberRelay.Text = _params.phidgetInitComNumberRelay.ToString();
            textBoxPhidgetDllDir.Text = _params.phidgetDllDir;
        }

        /// <summary>
        /// The text boxes are stacked 35 pixels apart, from y 50 to 225, below the colour check
        /// box.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.checkBoxHaveCouleur = new CheckBox();
            this.checkBoxHaveCouleur.Text = "Photocopieur couleur";
            this.checkBoxHaveCouleur.Location = new Point(12, 12);
            this.checkBoxHaveCouleur.Size = new Size(400, 28);
            this.Controls.Add(this.checkBoxHaveCouleur);

            this.textBoxReaderIDNoirBlanc = addTextBox("Lecteur noir et blanc (ID)", 50);
            this.textBoxReaderIDCouleur = addTextBox("Lecteur couleur (ID)", 85);
            this.textBoxMaxPhotoBySession = addTextBox("Photocopies maxi par session", 120);
            this.textBoxCloseDelay_sec = addTextBox("Fin de session sans copie (s)", 155);
            this.textBoxPhidgetInitComNumberRelay = addTextBox("Relais Phidget (n°)", 190);
            this.textBoxPhidgetDllDir = addTextBox("Dossier des dll Phidget", 225);
            this.textBoxPhidgetDllDir.Width = 300;

            Dialogue.addBoutonsOKAnnuler(this, "OK", new EventHandler(this.buttonOK_Click), 0F, 270, 180, new Size(150, 45), out this.buttonOK, out this.buttonAnnuler);
            Dialogue.setDialogue(this, this.buttonOK, this.buttonAnnuler, new Size(530, 330), "Paramètres photocopie");
            this.ResumeLayout(false);
        }

        private TextBox addTextBox(string libelle, int y)
        {
            return Dialogue.addTextBox(this, libelle, y, 200, 100);
        }

        /// <summary>
        /// Every value is parsed into locals before any assignment, so one bad entry leaves _params
        /// completely unchanged.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            int readerIDNoirBlanc, readerIDCouleur, maxPhotoBySession, closeDelay_sec;
            byte phidgetInitComNumberRelay;
            try
            {
                readerIDNoirBlanc = int.Parse(textBoxReaderIDNoirBlanc.Text);
                readerIDCouleur = int.Parse(textBoxReaderIDCouleur.Text);
                maxPhotoBySession = int.Parse(textBoxMaxPhotoBySession.Text);
                closeDelay_sec = int.Parse(textBoxCloseDelay_sec.Text);
                // Parsed as a byte, so only 0 to 255 is accepted. A value such as 256 or -1 fails
                // and shows the whole-number message.
                phidgetInitComNumberRelay = byte.Parse(textBoxPhidgetInitComNumberRelay.Text);
            }
            catch
            {
                MessageForm.ShowFlash("Les valeurs doivent être des nombres entiers");
                return;
            }
            _params.haveCouleur = checkBoxHaveCouleur.Checked;
            _params.readerIDNoirBlanc = readerIDNoirBlanc;
            _params.readerIDCouleur = readerIDCouleur;
            _params.maxPhotoBySession = maxPhotoBySession;
            _params.closeDelay_sec = closeDelay_sec;
            _params.phidgetInitComNumberRelay = phidgetInitComNumberRelay;
            // Only the directory is trimmed, and it is not checked to exist.
            _params.phidgetDllDir = textBoxPhidgetDllDir.Text.Trim();
            // Setting DialogResult closes the modal dialog, and the caller sees OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
