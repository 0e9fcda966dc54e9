using System;
using System.Windows.Forms;
using MIVENIX;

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

                TouchPanelClientObject tc;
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
                try
                {
                    Application.Run(form);
                }
                finally
                {
                    TCPServeurOnTP.serveurOnTP.sendStopServer();
                    tc.Dispose();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
