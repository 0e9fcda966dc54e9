/*
 * Main window of the socket server. It loads the XML config, opens the log console, mirrors each
 * logged line into a read-only text box, then creates the ServeurCheckAcces server. A one-second
 * timer stops the server and creates a new instance when ConnexionControl.restartMIVENIXServeur is
 * set or the configured automatic restart time has passed. Closing the window stops the timer,
 * unhooks the log handler and stops the server.
 */
using System;
using System.Windows.Forms;
using QUAMERA;

namespace TouchPanel
{
    /// <summary>
    /// Fenêtre principale du serveur MIVENIXServeur : affiche le journal,
    /// démarre le serveur et le redémarre sur demande (port 4556) ou à l'heure programmée.
    /// </summary>
    public class ServeurSocketForm : Form
    {
        private TextBox textBoxLog;
        private Timer timerRestart;
        private ServeurCheckAcces _serveur;
        private DateTime _lastRestartAuto = DateTime.Now;

        public ServeurSocketForm(string[] args)
        {
            Text = "MIVENIXServeur";
            Width = 800;
            Height = 500;
            textBoxLog = new TextBox();
            textBoxLog.Multiline = true;
            textBoxLog.ReadOnly = true;
            textBoxLog.ScrollBars = ScrollBars.Vertical;
            textBoxLog.Dock = DockStyle.Fill;
            Controls.Add(textBoxLog);

            // The config must be loaded before the console is created, because the console takes
            // its log level from ServeurConfig.config.
            ServeurConfig.createFromXMLFile(true);
            QUAMERAConsole.Create(QUAMERAFileNameFunctions.AddToApplicationPath("MIVENIXServeur.log"), true, true, ServeurConfig.config.loglevel, 2000, true);
            QUAMERAConsole.onNewLine += displayLine;
            MIVENIX.TouchPanelCongig.isServer = true;
            QUAMERAConsole.WriteLine("Démarrage de MIVENIXServeur", QUAMERAConsole.LogLevel.Always);

            // This blocks the constructor for the configured delay before the server is built, so
            // the window appears only after it.
            if (ServeurConfig.config.StartdelaySec > 0)
                System.Threading.Thread.Sleep(ServeurConfig.config.StartdelaySec * 1000);
            _serveur = new ServeurCheckAcces();

            timerRestart = new Timer();
            timerRestart.Interval = 1000;
            timerRestart.Tick += timerRestart_Tick;
            timerRestart.Start();

            FormClosing += ServeurSocketForm_FormClosing;
        }

        private void displayLine(string line)
        {
            if (IsDisposed) return;
            // Log lines can arrive from other threads, so they are re-posted to the UI thread with
            // BeginInvoke. Any exception from posting is ignored and the line is dropped.
            if (InvokeRequired)
            {
                try { BeginInvoke(new EventMessage(displayLine), line); } catch { }
                return;
            }
            textBoxLog.AppendText(line + Environment.NewLine);
        }

        private bool restartAutoTimeReached()
        {
            if (ServeurConfig.config.restartAutoTimeStr == "") return false;
            DateTime heure = ServeurConfig.config.getRestartAutoTime();
            // The restart fires once per target time. For example, with a target of 03:00 and
            // _lastRestartAuto at 02:59, the tick at 03:00:01 returns true and stamps
            // _lastRestartAuto. Later ticks then find it no longer before 03:00.
            bool reached = _lastRestartAuto < heure && DateTime.Now >= heure;
            if (reached) _lastRestartAuto = DateTime.Now;
            return reached;
        }

        private void timerRestart_Tick(object sender, EventArgs e)
        {
            if (ConnexionControl.restartMIVENIXServeur || restartAutoTimeReached())
            {
                ConnexionControl.restartMIVENIXServeur = false;
                QUAMERAConsole.WriteLine("Redémarrage du serveur", QUAMERAConsole.LogLevel.Always);
                _serveur.stop();
                _serveur = new ServeurCheckAcces();
            }
        }

        private void ServeurSocketForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            timerRestart.Stop();
            QUAMERAConsole.onNewLine -= displayLine;
            _serveur.stop();
        }
    }
}
