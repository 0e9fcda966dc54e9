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
            for (int i = 0; i < touches.Length; i++)
            {
                Button touche = new Button();
                touche.Text = touches[i];
                touche.Font = new Font("Tahoma", 14F);
                touche.Location = new Point(12 + (i % 3) * 100, 85 + (i / 3) * 55);
                touche.Size = new Size(95, 50);
                if (touches[i] == "Effacer")
                    touche.Click += new EventHandler(this.buttonEffacer_Click);
                else
                    touche.Click += new EventHandler(this.buttonTouche_Click);
                this.Controls.Add(touche);
            }

            this.buttonOK = new Button();
            this.buttonOK.Text = "OK";
            this.buttonOK.Font = new Font("Tahoma", 14F);
            this.buttonOK.Location = new Point(12, 310);
            this.buttonOK.Size = new Size(145, 50);
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.Controls.Add(this.buttonOK);

            this.buttonAnnuler = new Button();
            this.buttonAnnuler.Text = "Annuler";
            this.buttonAnnuler.Font = new Font("Tahoma", 14F);
            this.buttonAnnuler.DialogResult = DialogResult.Cancel;
            this.buttonAnnuler.Location = new Point(167, 310);
            this.buttonAnnuler.Size = new Size(145, 50);
            this.Controls.Add(this.buttonAnnuler);

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonAnnuler;
            this.ClientSize = new Size(325, 375);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Confirmation";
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
