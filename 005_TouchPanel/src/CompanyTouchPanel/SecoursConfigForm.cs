/*
 * Modal confirmation for switching to backup mode, with two checkboxes preloaded from the ref
 * flags. confirmSecourMode returns false and leaves both flags unchanged unless the dialog ends
 * with OK. In that case it copies the checkbox states back and returns true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TouchPanel
{
    /// <summary>
    /// Confirmation du passage en mode secours et de ses options
    /// </summary>
    public class SecoursConfigForm : Form
    {
        private CheckBox checkBoxStartInSecoursMode;
        private CheckBox checkBoxSecoursOnlyIndivInList;
        private Button buttonOK;
        private Button buttonAnnuler;

        /// <summary>
        /// retourne true si le passage en mode secours est confirmé ; les deux options sont alors mises à jour
        /// </summary>
        public static bool confirmSecourMode(ref bool startInSecoursMode, ref bool secoursOnlyIndivInList)
        {
            using (SecoursConfigForm f = new SecoursConfigForm())
            {
                f.checkBoxStartInSecoursMode.Checked = startInSecoursMode;
                f.checkBoxSecoursOnlyIndivInList.Checked = secoursOnlyIndivInList;
                // Only the validating button, created without a click handler, sets
                // DialogResult.OK. Annuler, Escape or closing the window all lead to the false
                // branch.
                if (f.ShowDialog() != DialogResult.OK)
                    return false;
                startInSecoursMode = f.checkBoxStartInSecoursMode.Checked;
                secoursOnlyIndivInList = f.checkBoxSecoursOnlyIndivInList.Checked;
                return true;
            }
        }

        public SecoursConfigForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            Label label = new Label();
            label.Text = "Confirmer le passage en mode SECOURS (contrôle sans le serveur)";
            label.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            label.Location = new Point(12, 12);
            label.Size = new Size(460, 50);
            this.Controls.Add(label);

            this.checkBoxStartInSecoursMode = new CheckBox();
            this.checkBoxStartInSecoursMode.Text = "Démarrer le programme en mode secours";
            this.checkBoxStartInSecoursMode.Location = new Point(12, 70);
            this.checkBoxStartInSecoursMode.Size = new Size(460, 30);
            this.Controls.Add(this.checkBoxStartInSecoursMode);

            this.checkBoxSecoursOnlyIndivInList = new CheckBox();
            this.checkBoxSecoursOnlyIndivInList.Text = "Accepter uniquement les individus de la liste";
            this.checkBoxSecoursOnlyIndivInList.Location = new Point(12, 105);
            this.checkBoxSecoursOnlyIndivInList.Size = new Size(460, 30);
            this.Controls.Add(this.checkBoxSecoursOnlyIndivInList);

            Dialogue.addBoutonsOKAnnuler(this, "Mode secours", null, 12F, 150, 272, new Size(200, 50), out this.buttonOK, out this.buttonAnnuler);
            Dialogue.setDialogue(this, this.buttonOK, this.buttonAnnuler, new Size(485, 215), "Mode secours");
            this.ResumeLayout(false);
        }
    }
}
