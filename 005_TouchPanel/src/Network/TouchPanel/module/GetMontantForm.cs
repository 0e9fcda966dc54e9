/*
 * A modal keypad dialog for entering a euro amount. The static GetMontant shows it and copies the
 * amount to the caller only when the result is OK. The keys append to the text box, and a second
 * comma is refused. Valider parses the text with the invariant culture, rounds it and sets
 * DialogResult to OK, which closes the dialog.
 */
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
        /// <summary>
        /// Set only by buttonOK_Click just before DialogResult becomes OK; GetMontant reads it
        /// after ShowDialog returns.
        /// </summary>
        private double _montant;

        /// <summary>
        /// sur OK, v_montant reçoit le montant saisi
        /// </summary>
        public static DialogResult GetMontant(ref double v_montant)
        {
            using (GetMontantForm f = new GetMontantForm())
            {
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
            Dialogue.addPave(this, touches, 16F, 100, 60, new EventHandler(this.buttonTouche_Click), new EventHandler(this.buttonEffacer_Click));
            Dialogue.addBoutonsOKAnnuler(this, "Valider", new EventHandler(this.buttonOK_Click), 16F, 370, 167, new Size(145, 60), out this.buttonOK, out this.buttonAnnuler);
            Dialogue.setDialogue(this, this.buttonOK, this.buttonAnnuler, new Size(325, 445), "Montant");
            this.ResumeLayout(false);
        }

        private void buttonTouche_Click(object sender, EventArgs e)
        {
            string touche = ((Button)sender).Text;
            // A second comma is refused, so "12,5" cannot become "12,5,".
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
            // An empty field counts as 0, so Valider with nothing typed returns 0.
            if (texte == "")
                texte = "0";
            // The comma is turned into a point because the parse uses the invariant culture.
            // AllowDecimalPoint permits no sign and no thousands separator.
            if (!double.TryParse(texte, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out montant))
            {
                MessageForm.ShowFlash("Montant incorrect");
                return;
            }
            // Rounds to cents, e.g. "7,129" gives 7.129 and then 7.13.
            _montant = Math.Round(montant, 2);
            this.DialogResult = DialogResult.OK;
        }
    }
}
