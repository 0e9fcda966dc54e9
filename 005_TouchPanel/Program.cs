/*
 * Reads the configuration, creates the client object the configuration asks for and shares it with
 * the display, the main window and the TCP server. It then runs the window until it closes. On
 * exit it stops the server, releases the client object and may install an update and relaunch. Any
 * exception ends up in a message box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MIVENIX;
using QUAMERA;

namespace TouchPanel
{
    static class Program
    {
        /// <summary>
        /// Démarrage du terminal : configuration (config.xml), contrôleur demandé par la configuration,
        /// fenêtre principale, écoute du port 4556 ; tout est arrêté à la fermeture de la fenêtre.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                TouchPanelCongig.loadFromFile();
                // The backup mode is reset from the configured start mode on every launch.
                TouchPanelCongig.config.secoursMode = TouchPanelCongig.config.startInSecoursMode;

                TouchPanelClientObject tc;
                // The photocopy service is checked first, so it wins even when
                // isBornePreEncaissement is also set.
                if (TouchPanelCongig.config.service == Service.C_Photocopie)
                {
                    tc = new TouchPanelClientObjectPhotocop();
                }
                else if (TouchPanelCongig.config.isBornePreEncaissement)
                {
                    tc = new TouchPanelClientBornePreEncaissement();
                    DisplayClass.Borne_PreEncaissement = true;
                }
                else
                {
                    tc = new TouchPanelClientObject();
                }
                DisplayClass.tcObject = tc;

                TouchPanelClientForm form = new TouchPanelClientForm(tc);
                TCPServeurOnTP.serveurOnTP = new TCPServeurOnTP(tc);
                // The finally stops the server and disposes tc even if Application.Run throws. The
                // exception then goes to the outer catch, and restartIfAsked is skipped.
                try
                {
                    Application.Run(form);
                }
                finally
                {
                    TCPServeurOnTP.serveurOnTP.sendStopServer();
                    tc.Dispose();
                }
                restartIfAsked();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// fermeture pour redémarrer (TouchPanelProcessControl.signalRestart) : la mise à jour est installée
        /// (fichiers du dossier MAJ, ou du dossier d'un fichier choisi), puis le terminal est relancé
        /// </summary>
        private static void restartIfAsked()
        {
            RestartAction action = TouchPanelProcessControl.getRestartAction();
            // For any action other than the two update actions, majDir stays null and no file is
            // copied.
            string majDir = null;
            if (action == RestartAction.majfromserveur)
            {
                majDir = QUAMERAFileNameFunctions.AddToApplicationPath("MAJ");
            }
            else if (action == RestartAction.majfromfile)
            {
                OpenFileDialog f = new OpenFileDialog();
                if (f.ShowDialog() == DialogResult.OK)
                    majDir = Path.GetDirectoryName(f.FileName);
            }
            // Installation is skipped when the source folder is the application folder itself.
            // Both paths are compared with trailing separators trimmed.
            if (majDir != null && Directory.Exists(majDir) && Path.GetFullPath(majDir).TrimEnd('/', '\\') != QUAMERAFileNameFunctions.GetApplicationPath())
            {
                foreach (string file in Directory.GetFiles(majDir))
                {
                    string dest = QUAMERAFileNameFunctions.AddToApplicationPath(Path.GetFileName(file));
                    if (File.Exists(dest))
                    {
                        string old = dest + ".old";
                        // An earlier .old copy is deleted first because File.Move fails when its
                        // destination already exists.
                        File.Delete(old);
                        File.Move(dest, old); // le processus en cours garde l'ancien fichier
                    }
                    File.Copy(file, dest);
                }
            }
            // The program is relaunched for every action except none, even when the file dialog
            // was cancelled and nothing was copied.
            if (action != RestartAction.none)
                TouchPanelProcessControl.startAndExit("");
        }
    }
}
