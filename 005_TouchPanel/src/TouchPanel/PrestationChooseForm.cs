/*
 * Touch dialog that offers one large button per valid prestation ID from the configuration.
 * getPrestation builds the dialog and returns the ID of the pressed button. It returns 0 when no
 * valid ID is configured or when the user cancels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Choix de la prestation avant le contrôle d'accès (config.prestationChoisir).
    /// Les prestations sont config.prestationsID et config.prestationsDes, listes séparées par ';'
    /// </summary>
    public class PrestationChooseForm : Form
    {
        private int _prestation;
        private Button buttonAnnuler;

        /// <summary>
        /// retourne l'ID de la prestation choisie, 0 si annulé
        /// </summary>
        public static int getPrestation()
        {
            string[] ids = TouchPanelCongig.config.prestationsID.Split(';');
            string[] designations = TouchPanelCongig.config.prestationsDes.Split(';');
            using (PrestationChooseForm f = new PrestationChooseForm(ids, designations))
            {
                // The Controls collection holds the Annuler button plus one button per valid ID. A
                // count of 1 or less therefore means no valid prestation; for example,
                // prestationsID "0;abc" gives only Annuler.
                if (f.Controls.Count <= 1)
                {
                    MessageForm.ShowFlash("Aucune prestation n'est configurée");
                    return 0;
                }
                if (f.ShowDialog() == DialogResult.OK)
                    return f._prestation;
                return 0;
            }
        }

        public PrestationChooseForm(string[] ids, string[] designations)
        {
            InitializeComponent();
            int y = 12;
            for (int i = 0; i < ids.Length; i++)
            {
                int id;
                // Entries that do not parse or are not positive are skipped. i still indexes the
                // raw list, so each designation stays paired with the ID at the same position.
                if (!int.TryParse(ids[i].Trim(), out id) || id <= 0)
                    continue;
                Button buttonPrestation = new Button();
                // A designation that is missing or blank falls back to "Prestation N".
                if (i < designations.Length && designations[i].Trim() != "")
                    buttonPrestation.Text = designations[i].Trim();
                else
                    buttonPrestation.Text = "Prestation " + id.ToString();
                buttonPrestation.Tag = id;
                buttonPrestation.Font = new Font("Tahoma", 18F);
                buttonPrestation.Location = new Point(12, y);
                buttonPrestation.Size = new Size(460, 60);
                buttonPrestation.Click += new EventHandler(this.buttonPrestation_Click);
                this.Controls.Add(buttonPrestation);
                // Each row takes 70 pixels: a 60-pixel button plus a 10-pixel gap.
                y += 70;
            }
            this.buttonAnnuler.Location = new Point(12, y + 10);
            // With two prestations y ends at 152, so Annuler sits at 162 and the client height is
            // 237.
            this.ClientSize = new Size(485, y + 85);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.buttonAnnuler = Dialogue.addBoutonAnnuler(this, "Annuler", 16F, Point.Empty, new Size(460, 60));

            this.CancelButton = this.buttonAnnuler;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ControlBox = false;
            this.TopMost = true;
            this.Text = "Choisissez votre prestation";
            this.ResumeLayout(false);
        }

        private void buttonPrestation_Click(object sender, EventArgs e)
        {
            // The Tag holds the boxed int set when the button was created.
            _prestation = (int)((Button)sender).Tag;
            this.DialogResult = DialogResult.OK;
        }
    }
}
