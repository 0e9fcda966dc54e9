using System;
using System.Drawing;
using System.Windows.Forms;

namespace TouchPanel
{
    /// <summary>
    /// Construction commune des petites boîtes de dialogue du terminal : pavé de touches, boutons OK / Annuler, zones de saisie, fenêtre
    /// </summary>
    internal static class Dialogue
    {
        /// <summary>
        /// pavé de touches sur 3 colonnes à partir de (12, y), touches de 95 x hauteur en Tahoma taillePolice :
        /// la touche "Effacer" appelle clickEffacer, les autres clickTouche
        /// </summary>
        public static void addPave(Form form, string[] touches, float taillePolice, int y, int hauteur, EventHandler clickTouche, EventHandler clickEffacer)
        {
            for (int i = 0; i < touches.Length; i++)
            {
                Button touche = new Button();
                touche.Text = touches[i];
                touche.Font = new Font("Tahoma", taillePolice);
                touche.Location = new Point(12 + (i % 3) * 100, y + (i / 3) * (hauteur + 5));
                touche.Size = new Size(95, hauteur);
                if (touches[i] == "Effacer")
                    touche.Click += clickEffacer;
                else
                    touche.Click += clickTouche;
                form.Controls.Add(touche);
            }
        }

        /// <summary>
        /// bouton de validation texteOK en (12, y) et bouton "Annuler" en (xAnnuler, y), de même taille ;
        /// le bouton de validation appelle clickOK, ou, sans clickOK, ferme la fenêtre avec DialogResult.OK
        /// </summary>
        public static void addBoutonsOKAnnuler(Form form, string texteOK, EventHandler clickOK, float taillePolice, int y, int xAnnuler, Size taille, out Button buttonOK, out Button buttonAnnuler)
        {
            buttonOK = addBouton(form, texteOK, taillePolice, new Point(12, y), taille);
            if (clickOK != null)
                buttonOK.Click += clickOK;
            else
                buttonOK.DialogResult = DialogResult.OK;
            buttonAnnuler = addBoutonAnnuler(form, "Annuler", taillePolice, new Point(xAnnuler, y), taille);
        }

        /// <summary>
        /// bouton qui ferme la fenêtre avec DialogResult.Cancel
        /// </summary>
        public static Button addBoutonAnnuler(Form form, string texte, float taillePolice, Point location, Size taille)
        {
            Button button = addBouton(form, texte, taillePolice, location, taille);
            button.DialogResult = DialogResult.Cancel;
            return button;
        }

        /// <summary>
        /// bouton en Tahoma taillePolice (0 : police de la fenêtre)
        /// </summary>
        private static Button addBouton(Form form, string texte, float taillePolice, Point location, Size taille)
        {
            Button button = new Button();
            button.Text = texte;
            if (taillePolice > 0)
                button.Font = new Font("Tahoma", taillePolice);
            button.Location = location;
            button.Size = taille;
            form.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// libellé en (12, y + 3), large de largeurLibelle, et à sa droite la zone de saisie, large de largeurTextBox
        /// </summary>
        public static TextBox addTextBox(Form form, string libelle, int y, int largeurLibelle, int largeurTextBox)
        {
            Label label = new Label();
            label.Text = libelle;
            label.Location = new Point(12, y + 3);
            label.Size = new Size(largeurLibelle, 24);
            form.Controls.Add(label);
            TextBox textBox = new TextBox();
            textBox.Location = new Point(15 + largeurLibelle, y);
            textBox.Size = new Size(largeurTextBox, 24);
            form.Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// fenêtre de dialogue fixe et centrée, sans agrandir ni réduire ; Entrée sur buttonOK (null : aucun), Echap sur buttonAnnuler
        /// </summary>
        public static void setDialogue(Form form, IButtonControl buttonOK, IButtonControl buttonAnnuler, Size clientSize, string titre)
        {
            form.AcceptButton = buttonOK;
            form.CancelButton = buttonAnnuler;
            form.ClientSize = clientSize;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.Text = titre;
        }
    }
}
