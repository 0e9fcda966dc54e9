/*
 * Modal prompt for a badge code. Keypad buttons append their caption to a masked text box, and
 * Effacer clears it. OK closes with DialogResult.OK only when the trimmed code is non-empty and
 * TouchPanelCongig.config.isBadgeConfig accepts it; otherwise the box is cleared and a flash
 * message is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Demande le code d'un badge de configuration (pavé numérique) avant l'accès aux onglets protégés
    /// </summary>
    public class ConfirmBadgeForm : Form
    {
        private TextBox textBoxBadge;
        private Button buttonOK;
        private Button buttonAnnuler;

        public static DialogResult confirm()
        {
            using (ConfirmBadgeForm f = new ConfirmBadgeForm())
            {
                return f.ShowDialog();
            }
        }

        public ConfirmBadgeForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            Label label = new Label();
            label.Text = "Code du badge de configuration";
            label.Location = new Point(12, 12);
            label.Size = new Size(300, 24);
            this.Controls.Add(label);

            this.textBoxBadge = new TextBox();
            this.textBoxBadge.PasswordChar = '*';
            this.textBoxBadge.Font = new Font("Tahoma", 16F);
            this.textBoxBadge.Location = new Point(12, 40);
            this.textBoxBadge.Size = new Size(300, 32);
            this.Controls.Add(this.textBoxBadge);

            string[] touches = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "0", "Effacer" };
            Dialogue.addPave(this, touches, 14F, 85, 50, new EventHandler(this.buttonTouche_Click), new EventHandler(this.buttonEffacer_Click));
            Dialogue.addBoutonsOKAnnuler(this, "OK", new EventHandler(this.buttonOK_Click), 14F, 310, 167, new Size(145, 50), out this.buttonOK, out this.buttonAnnuler);
            Dialogue.setDialogue(this, this.buttonOK, this.buttonAnnuler, new Size(325, 375), "Confirmation");
            this.ResumeLayout(false);
        }

        private void buttonTouche_Click(object sender, EventArgs e)
        {
            textBoxBadge.Text += ((Button)sender).Text;
        }

        private void buttonEffacer_Click(object sender, EventArgs e)
        {
            textBoxBadge.Text = "";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string badge = textBoxBadge.Text.Trim();
            // Setting DialogResult closes the modal dialog, and confirm returns that result. On a
            // wrong code the dialog stays open for another try.
            if (badge != "" && TouchPanelCongig.config.isBadgeConfig(badge))
            {
                this.DialogResult = DialogResult.OK;
                return;
            }
            textBoxBadge.Text = "";
            MessageForm.ShowFlash("Code incorrect");
        }
    }
}
