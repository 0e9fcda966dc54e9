using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using QUAMERA;

namespace TouchPanel
{
    /// <summary>
    /// Saisie d'un montant en euros au pavé numérique
    /// </summary>
    public class GetMontantForm : Form
    {
        private TextBox textBoxMontant;
        private Button buttonOK;
        private Button buttonAnnuler;
        private double _montant;

        /// <summary>
        /// sur OK, v_montant reçoit le montant saisi
        /// </summary>
        public static DialogResult GetMontant(ref double v_montant)
        {
            using (GetMontantForm f = new GetMontantForm())
            {
                if (v_montant != 0)
                    f.textBoxMontant.Text = v_montant.ToString("0.##", CultureInfo.InvariantCulture).Replace('.', ',');
                DialogResult res = f.ShowDialog();
                if (res == DialogResult.OK)
                    v_montant = f._montant;
                return res;
            }
        }

        public GetMontantForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            Label label = new Label();
            label.Text = "Montant du chèque (€)";
            label.Font = new Font("Tahoma", 14F);
            label.Location = new Point(12, 12);
            label.Size = new Size(300, 28);
            this.Controls.Add(label);

            this.textBoxMontant = new TextBox();
            this.textBoxMontant.Font = new Font("Tahoma", 20F);
            this.textBoxMontant.TextAlign = HorizontalAlignment.Right;
            this.textBoxMontant.Location = new Point(12, 45);
            this.textBoxMontant.Size = new Size(300, 40);
            this.Controls.Add(this.textBoxMontant);

            string[] touches = new string[] { "7", "8", "9", "4", "5", "6", "1", "2", "3", "0", ",", "Effacer" };
            for (int i = 0; i < touches.Length; i++)
            {
                Button touche = new Button();
                touche.Text = touches[i];
                touche.Font = new Font("Tahoma", 16F);
                touche.Location = new Point(12 + (i % 3) * 100, 100 + (i / 3) * 65);
                touche.Size = new Size(95, 60);
                if (touches[i] == "Effacer")
                    touche.Click += new EventHandler(this.buttonEffacer_Click);
                else
                    touche.Click += new EventHandler(this.buttonTouche_Click);
                this.Controls.Add(touche);
            }

            this.buttonOK = new Button();
            this.buttonOK.Text = "Valider";
            this.buttonOK.Font = new Font("Tahoma", 16F);
            this.buttonOK.Location = new Point(12, 370);
            this.buttonOK.Size = new Size(145, 60);
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.Controls.Add(this.buttonOK);

            this.buttonAnnuler = new Button();
            this.buttonAnnuler.Text = "Annuler";
            this.buttonAnnuler.Font = new Font("Tahoma", 16F);
            this.buttonAnnuler.DialogResult = DialogResult.Cancel;
            this.buttonAnnuler.Location = new Point(167, 370);
            this.buttonAnnuler.Size = new Size(145, 60);
            this.Controls.Add(this.buttonAnnuler);

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonAnnuler;
            this.ClientSize = new Size(325, 445);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Montant";
            this.ResumeLayout(false);
        }

        private void buttonTouche_Click(object sender, EventArgs e)
        {
            string touche = ((Button)sender).Text;
            if (touche == "," && textBoxMontant.Text.IndexOf(',') >= 0)
                return;
            textBoxMontant.Text += touche;
        }

        private void buttonEffacer_Click(object sender, EventArgs e)
        {
            textBoxMontant.Text = "";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            double montant;
            string texte = textBoxMontant.Text.Trim().Replace(',', '.');
            if (texte == "")
                texte = "0";
            if (!double.TryParse(texte, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out montant))
            {
                MessageForm.ShowFlash("Montant incorrect");
                return;
            }
            _montant = Math.Round(montant, 2);
            this.DialogResult = DialogResult.OK;
        }
    }
}
