using System;
using System.Windows.Forms;
using QUAMERA;

namespace TouchPanel
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                QUAMERADebug.setValuesFromArgs(args);

                // The single-instance object lives for the whole run, including Application.Run,
                // and is released only when Main exits.
                using (InstanceUnique monInstanceUnique = new InstanceUnique("MIVENIXServeur"))
                {
                    if (monInstanceUnique.IsRunning())
                    {
                        // The log console is created on this exit path so the warning can be
                        // written before returning.
                        QUAMERAConsole.Create(QUAMERAFileNameFunctions.AddToApplicationPath("MIVENIXServeur.log"), true, true, QUAMERAConsole.LogLevel.LOG_WARNING_AND_ERROR, 2000, true);

                        QUAMERAConsole.WriteLine("Une application MIVENIXServeur (ServeurSocket.exe) est déjà lancée");
                        // un MessageBox.Show ne s'affiche pas (normal) alors que le processus continu à tourner (il faut utiliser le gestionnaire des tâches pour le tuer).
                        // Quand il s'agit du service, il faut faire un QUAMERA.ProcessTools.SameProcessRunning (voir ci-dessous).
                        // normalement quand on fait ça dans le service, il n'y a pas de fenêtre associée...
                        try
                        {
                            // Any failure to show the box is ignored, so the process always
                            // reaches the return below.
                            System.Windows.Forms.MessageBox.Show("Une application MIVENIXServeur (ServeurSocket.exe) est déjà lancée", "Erreur", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                        catch (System.Exception)
                        {
                        }
                        return; // on quitte s'il y a déjà une instance
                    }

                    // s'il n'y a pas d'autre instance -> c'est une mise à jour et le précédent n'a pas été fermé
                    // QUAMERA.InstanceUnique ne le detecte pas, il faut faire
                    if (QUAMERA.ProcessTools.SameProcessRunning())
                    {
                        QUAMERAConsole.Create(QUAMERAFileNameFunctions.AddToApplicationPath("MIVENIXServeur.log"), true, true, QUAMERAConsole.LogLevel.LOG_WARNING_AND_ERROR, 2000, true);
                        QUAMERAConsole.WriteLine("Une application MIVENIXServeur (ServeurSocket.exe) est déjà lancée");
                        return; // on quitte s'il y a déjà une instance
                    }

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    {
                        bool lancementNormal = true; // Si true -> lancement normal, si false -> on a demandé de faire autre chose (start_with_windows, nouvelle fonction par exemple
                        // Any argument containing "start_with_windows", ignoring case and
                        // surrounding spaces, only registers startup. The form is skipped whether
                        // registration succeeds or fails.
                        foreach (string s in args)
                            if (s.Trim().ToLower().Contains("start_with_windows"))
                            {
                                try
                                {
                                    QUAMERA.QUAMERARegistryStartOnWindows.StartOnWindowsStart();
                                    MessageBox.Show("Le démarrage du programme MIVENIXServeur au lancement de windows est activé");
                                    lancementNormal = false;

                                }
                                catch (System.Exception ex)
                                {
                                    MessageBox.Show("Impossible de modifier la valeur 'lancement au démarrage de Windows' : " + ex.Message);
                                    lancementNormal = false;
                                }
                            }
                        // The form is shown only when no start_with_windows argument was given.
                        if (lancementNormal == true)
                            Application.Run(new ServeurSocketForm(args));
                    }
                }
            }
            catch (Exception ex)
            {
                // Even a failure to display the error is swallowed, so Main never throws.
                try
                {
                    MessageBox.Show(ex.Message);
                }
                catch { }
            }
        }


    }
}
