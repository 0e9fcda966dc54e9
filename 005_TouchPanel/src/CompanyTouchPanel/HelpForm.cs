/*
 * Read-only modal text viewer that shows either a help text built from the current terminal
 * configuration or the contents of the program's log file. show picks the title and text, puts the
 * caret at the end so the last lines are visible, then shows the dialog. The log path comes from
 * the active console, or else from a .log file next to the executable and named after it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Fenêtre d'aide de la configuration, ou affichage du journal (log) du programme
    /// </summary>
    public class HelpForm : Form
    {
        private TextBox textBoxTexte;
        private Button buttonFermer;

        public static void show()
        {
            show(false);
        }

        public static void show(bool afficherLog)
        {
            using (HelpForm f = new HelpForm())
            {
                if (afficherLog)
                {
                    f.Text = "Journal";
                    f.textBoxTexte.Text = lireLog();
                }
                else
                {
                    f.Text = "Aide";
                    f.textBoxTexte.Text = texteAide();
                }
                f.textBoxTexte.SelectionStart = f.textBoxTexte.Text.Length;
                f.textBoxTexte.ScrollToCaret();
                f.ShowDialog();
            }
        }

        public HelpForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.textBoxTexte = new TextBox();
            this.textBoxTexte.Multiline = true;
            this.textBoxTexte.ReadOnly = true;
            this.textBoxTexte.ScrollBars = ScrollBars.Both;
            this.textBoxTexte.WordWrap = false;
            this.textBoxTexte.Dock = DockStyle.Fill;
            this.textBoxTexte.Font = new Font(FontFamily.GenericMonospace, 10F);

            this.buttonFermer = new Button();
            this.buttonFermer.Text = "Fermer";
            this.buttonFermer.Font = new Font("Tahoma", 14F);
            this.buttonFermer.Dock = DockStyle.Bottom;
            this.buttonFermer.Height = 50;
            this.buttonFermer.DialogResult = DialogResult.Cancel;

            this.Controls.Add(this.textBoxTexte);
            this.Controls.Add(this.buttonFermer);
            this.CancelButton = this.buttonFermer;
            this.ClientSize = new Size(780, 440);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimizeBox = false;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// le fichier journal écrit par QUAMERAConsoleCE
        /// </summary>
        private static string fichierLog()
        {
            if (QUAMERAConsole.Active)
                return QUAMERAConsole.fileName;
            // This is the fallback when the console is not active. For example, an app domain
            // named TouchPanel.exe gives TouchPanel.log in the base directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");
        }

        private static string lireLog()
        {
            string fichier = fichierLog();
            try
            {
                if (fichier == null || !File.Exists(fichier))
                    return "Journal vide";
                // The file is opened with FileShare.ReadWrite so it can be read while the logger
                // still holds it open for writing.
                using (FileStream fs = new FileStream(fichier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs))
                {
                    // CRLF first becomes LF so that the second replace does not double it. Then
                    // every LF becomes the platform newline, which the multiline text box needs to
                    // break lines on Windows.
                    return sr.ReadToEnd().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                // Any read failure is shown as the text itself instead of being thrown, so the
                // dialog still opens.
                return "Erreur de lecture du journal " + fichier + " : " + ex.Message;
            }
        }

        private static string texteAide()
        {
            string nl = Environment.NewLine;
            TouchPanelCongig c = TouchPanelCongig.config;
            // Values are read from TouchPanelCongig.config at call time, so the help reflects the
            // settings currently loaded.
            return "TouchPanel - version " + c.version + nl
                + "Fichier de configuration : " + TouchPanelCongig.XMLFilename + nl
                + "Serveur : " + c.serverAccesType.ToString() + " " + c.serverIP + ":" + c.serverPort.ToString() + nl
                + "Lecteur : " + c.readerID.ToString() + nl
                + nl
                + "Onglet Actions : rechargement des individus et des photos, mode secours, blocage des accès," + nl
                + "  redémarrage ou fermeture du programme." + nl
                + "Onglet Configuration : paramètres du terminal (les onglets autres que Actions demandent" + nl
                + "  le code du badge de configuration). 'Enregistrer' sauvegarde et redémarre le programme." + nl
                + "  L'onglet 'Fichier' modifie directement le fichier de configuration (administrateurs)." + nl
                + "Onglet Autres : mises à jour, fichiers, photos, journal." + nl
                + "Onglet Test : test du matériel, redémarrage du serveur." + nl;
        }
    }
}
