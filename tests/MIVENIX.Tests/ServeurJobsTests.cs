/*
 * Tests the server jobs that run beside single answers: Morpho terminal messages, restarts from
 * the window, display duplication onto a panel, pushed actions and counters. All tests share one
 * fixture database, which is loaded with exemple.sql only while INDIVIDU is empty. Each test
 * starts its own server through startServeur with a config change, stops it in finally and undoes
 * any rows or files it altered. waitFor polls while pumping window messages, and LogCapture
 * collects console lines to assert on. Tests that use port 4556 first wait for it to be free.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using QUAMERA;
using TouchPanel;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The server's other jobs (Morpho terminals, restart, display duplication, pushed actions, counters)
    /// through the server object (or its window) on loopback, port 14512; the panel's port 4556 is fixed in the code.
    /// </summary>
    [Collection("Database")]
    public class ServeurJobsTests : IClassFixture<TestDatabase>
    {
        private const int port = 14512;
        private readonly DataConnectionMIVENIX _conn;

        public ServeurJobsTests(TestDatabase db)
        {
            // The fixture outlives each test instance, so the sample data is inserted only on the
            // first run, while INDIVIDU is empty.
            _conn = db.Connect();
            if (_conn.SelectInt("select count(*) from INDIVIDU") == 0)
                foreach (string sql in TestDatabase.ReadScript("exemple.sql"))
                    _conn.Exec(sql);
        }

        /// <summary>
        /// Checks every 100 ms, running Application.DoEvents between checks so forms can process
        /// events, and checks once more after the deadline. For example, 5000 ms gives about 50
        /// tries.
        /// </summary>
        private static bool waitFor(Func<bool> condition, int timeout_ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout_ms);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// Binding a listener on every interface succeeds only if nothing holds the port; the
        /// SocketException marks it as used.
        /// </summary>
        private static bool portFree(int p)
        {
            try
            {
                TcpListener l = new TcpListener(IPAddress.Any, p);
                l.Start();
                l.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>port 4556 may be used by a panel tried by hand: wait for it</summary>
        private static void wait4556()
        {
            Assert.True(waitFor(() => portFree(4556), 120000), "port 4556 occupé");
        }

        /// <summary>
        /// The XML config is reloaded, the port set and the test's change applied, all before the
        /// server is constructed.
        /// </summary>
        private static ServeurCheckAcces startServeur(Action<ServeurConfig> configure)
        {
            ServeurConfig.createFromXMLFile(true);
            SocketsParam.serverPort = port;
            configure(ServeurConfig.config);
            return new ServeurCheckAcces();
        }

        /// <summary>
        /// One connection for each check, closed once the reply is read.
        /// </summary>
        private static CheckAccesInfos checkAcces(string badge, int reader)
        {
            using (ClientSocket client = new ClientSocket("127.0.0.1"))
                return client.checkAcces(new SendCheckAccesInfo(badge, reader));
        }

        /// <summary>log lines written while action runs</summary>
        private sealed class LogCapture : IDisposable
        {
            /// <summary>
            /// Locked because lines can come from server threads while the test reads text.
            /// </summary>
            private readonly StringBuilder _text = new StringBuilder();
            /// <summary>
            /// Kept so that Dispose removes the same delegate instance it added.
            /// </summary>
            private readonly EventMessage _onLine;

            public LogCapture()
            {
                _onLine = line => { lock (_text) _text.AppendLine(line); };
                QUAMERAConsole.onNewLine += _onLine;
            }

            public string text
            {
                get { lock (_text) return _text.ToString(); }
            }

            public void Dispose()
            {
                QUAMERAConsole.onNewLine -= _onLine;
            }
        }

        [Fact]
        public void Morpho_TerminalMessage_IsCheckedOnTheReaderOfItsIP_AndAnsweredWith51()
        {
            // the listener binds the first IPv4 address of this machine's name: the terminal connects there, its reader names it
            IPAddress host = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork);
            // The reader whose IP matches the terminal's address handles its messages; the IP is
            // cleared again in finally.
            _conn.Exec("update LECTEUR set IP = '" + host + "' where ID = 1");
            // Baseline, because the shared database already holds passages from other tests.
            int passages = _conn.SelectInt("select count(*) from PASSAGE where INDIVIDU = 101 and LECTEUR = 1 and REFUS = 0");
            ServeurCheckAcces serveur = startServeur(c => c.manageMorphoWave = true);
            TcpClient terminal = null;
            try
            {
                // Retries for up to 5 s until the Morpho listener on 11005 accepts.
                Assert.True(waitFor(() => { try { terminal = new TcpClient(host.ToString(), 11005); return true; } catch (SocketException) { return false; } }, 5000));
                using (terminal)
                {
                    NetworkStream stream = terminal.GetStream();
                    stream.ReadTimeout = 10000;
                    // Sends 50 bytes: the control-OK message for userID, zero padded. It then
                    // reads exactly 99 reply bytes, looping because Read can return fewer, and
                    // stops early if the stream closes.
                    Func<int, byte[]> send = userID =>
                    {
                        byte[] msg = new byte[50];
                        byte[] control = MorphoQUAMERA.MorphoMessageClient.getMsgControlOK(userID);
                        Array.Copy(control, msg, control.Length);
                        stream.Write(msg, 0, msg.Length);
                        byte[] reply = new byte[99];
                        int n = 0, r;
                        while (n < reply.Length && (r = stream.Read(reply, n, reply.Length - n)) > 0)
                            n += r;
                        return reply;
                    };

                    byte[] accepted = send(101);
                    // 9991 is not an individual of the sample data.
                    byte[] refused = send(9991);

                    // The replies share their first three bytes; the fourth is 02 for the accepted
                    // individual and 01 for the refused one.
                    Assert.Equal(new byte[] { 0x51, 0x60, 0x00, 0x02 }, accepted.Take(4).ToArray());
                    // The holder's name is sent as ASCII in the 90 bytes after the 8-byte header.
                    Assert.Contains("DUPONT Jean", Encoding.ASCII.GetString(accepted, 8, 90));
                    Assert.Equal(new byte[] { 0x51, 0x60, 0x00, 0x01 }, refused.Take(4).ToArray());
                }
                // Only the accepted message adds a passage.
                Assert.Equal(passages + 1, _conn.SelectInt("select count(*) from PASSAGE where INDIVIDU = 101 and LECTEUR = 1 and REFUS = 0"));
            }
            finally
            {
                serveur.stop();
                _conn.Exec("update LECTEUR set IP = null where ID = 1");
            }
        }

        [Fact]
        public void Window_RestartsTheServer_OnAConnectionTo4556_AndAtTheDailyTime()
        {
            wait4556();
            // The existing config.xml is kept as bytes and put back in finally, or deleted if
            // there was none.
            string configFile = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
            byte[] originalConfig = File.Exists(configFile) ? File.ReadAllBytes(configFile) : null;
            ServeurConfig.createFromXMLFile(true);
            ServeurConfig.config.serverPort = port;
            ServeurConfig.config.restartServerActivated = true;
            // The daily restart is set 8 s ahead, in HH:mm:ss, so it fires during the test.
            ServeurConfig.config.restartAutoTimeStr = DateTime.Now.AddSeconds(8).ToString("HH:mm:ss");
            // Written to config.xml before the window is created, so the window starts from these
            // settings.
            using (StreamWriter w = new StreamWriter(configFile))
                new XmlSerializer(typeof(ServeurConfig)).Serialize(w, ServeurConfig.config);

            ServeurSocketForm form = null;
            try
            {
                using (LogCapture log = new LogCapture())
                {
                    form = new ServeurSocketForm(new string[0]);
                    form.Show();
                    // Counts the log lines announcing a restart.
                    Func<int> restarts = () => log.text.Split('\n').Count(l => l.Contains("Redémarrage du serveur"));

                    // A connection to the panel port asks the window to restart the server once.
                    ClientSocketServeurControl.restartServeur_static("127.0.0.1");
                    Assert.True(waitFor(() => restarts() == 1, 5000));
                    using (ClientSocket client = new ClientSocket("127.0.0.1"))
                        Assert.True(client.testConnexion());

                    // The daily time fires the second restart within 15 s. Two more seconds must
                    // pass without a third.
                    Assert.True(waitFor(() => restarts() == 2, 15000));
                    waitFor(() => false, 2000);
                    Assert.Equal(2, restarts());
                    using (ClientSocket client = new ClientSocket("127.0.0.1"))
                        Assert.True(client.testConnexion());
                }
            }
            finally
            {
                if (form != null) form.Close();
                if (originalConfig != null) File.WriteAllBytes(configFile, originalConfig);
                else File.Delete(configFile);
            }
            // Both ports must be released after the window closes.
            Assert.True(waitFor(() => portFree(4556) && portFree(port), 5000));
        }

        [Fact]
        public void Duplication_ShowsEachResultOfTheReader_OnThePanelDisplay()
        {
            wait4556();
            // The panel's listener on 4556, which shows the duplicated results in a DisplayForm.
            TCPServeurOnTP panel = new TCPServeurOnTP();
            // Reader 1's results are copied to the display at 127.0.0.1.
            ServeurCheckAcces serveur = startServeur(c => { c.IDLecteurADupliquer = 1; c.IPAfficheurDupliquer = "127.0.0.1"; });
            Form display = null;
            try
            {
                // a sender that drops its connection must not block the panel's listener
                Assert.True(waitFor(() => { try { new TcpClient("127.0.0.1", 4556).Close(); return true; } catch (SocketException) { return false; } }, 5000));

                checkAcces("1234501017", 1);

                // Finds the open DisplayForm and reads its labels on the form's own thread through
                // Invoke, joined with "|".
                Func<string> texts = () =>
                {
                    display = Application.OpenForms.OfType<DisplayForm>().FirstOrDefault();
                    if (display == null) return "";
                    return (string)display.Invoke(new Func<string>(() => string.Join("|", display.Controls.OfType<Label>().Select(l => l.Text))));
                };
                // On failure the current label texts are shown.
                Assert.True(waitFor(() => texts().Contains("DUPONT Jean"), 10000), texts());
                Assert.Contains("Passage autorisé", texts());
            }
            finally
            {
                serveur.stop();
                // The display is closed on its own thread with BeginInvoke.
                panel.sendStopServer();
                if (display != null) display.BeginInvoke(new MethodInvoker(display.Close));
            }
            Assert.True(waitFor(() => portFree(4556), 5000));
        }

        [Fact]
        public void Actions_PendingForAConnectedPanel_ArePushedTo4556_AndMarkedDone()
        {
            wait4556();
            List<byte> received = new List<byte>();
            TcpListener panel = new TcpListener(IPAddress.Loopback, 4556);
            // Accepts connections one after another and appends every byte read in 16-byte chunks.
            // Stopping the listener makes Accept throw, which ends the thread.
            Thread panelThread = new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient c = panel.AcceptTcpClient())
                        {
                            byte[] b = new byte[16];
                            int n;
                            while ((n = c.GetStream().Read(b, 0, b.Length)) > 0)
                                lock (received) received.AddRange(b.Take(n));
                        }
                }
                catch (SocketException) { }
            });
            // Background, so the thread cannot keep the test process alive.
            panelThread.IsBackground = true;

            ServeurCheckAcces serveur = startServeur(c => c.checkActions = true);
            try
            {
                checkAcces("1234501017", 1); // the panel of reader 1 is now known, from 127.0.0.1
                using (LogCapture log = new LogCapture())
                {
                    // Action 5 for reader 1; nothing listens on 4556 yet.
                    _conn.Exec("insert into TOUCHPANEL_ACTION (ID, \"ACTION\", LECTEUR, \"dateheure_ask\") values (1, 5, 1, current_timestamp)");
                    // the panel does not listen yet: its action stays to do, and is pushed once it listens
                    Assert.True(waitFor(() => log.text.Contains("Erreur Envoi de la commande RELAYS_ALWAYS_OPEN"), 15000), log.text);
                    // After the failed send, no TOUCHPANEL_ACTION_DONE row exists.
                    Assert.True(waitFor(() => _conn.SelectInt("select count(*) from TOUCHPANEL_ACTION_DONE where ID = 1") == 0, 2000));
                }
                panel.Start();
                panelThread.Start();

                // Each push is the command byte followed by QUIT.
                byte[] open = { (byte)CheckAccesCommand.Command.RELAYS_ALWAYS_OPEN, (byte)CheckAccesCommand.Command.QUIT };
                // Compares byte values as comma-joined decimal text, so the pair is found anywhere
                // in what was received.
                Func<byte[], bool> got = cmds => { lock (received) return string.Join(",", received).Contains(string.Join(",", cmds)); };
                Assert.True(waitFor(() => got(open), 15000));
                // Once pushed, the action is recorded as done for reader 1.
                Assert.Equal(1, _conn.SelectInt("select count(*) from TOUCHPANEL_ACTION_DONE where ID = 1 and LECTEUR = 1"));

                // Pushes to every panel the server knows.
                serveur.touchPanel_action.sendCommandeToAll(CheckAccesCommand.Command.RELAYS_ACTIVE);
                Assert.True(got(new byte[] { (byte)CheckAccesCommand.Command.RELAYS_ACTIVE, (byte)CheckAccesCommand.Command.QUIT }));

                // a stopped (or restarted) server no longer pushes
                serveur.stop();
                _conn.Exec("insert into TOUCHPANEL_ACTION (ID, \"ACTION\", LECTEUR, \"dateheure_ask\") values (2, 6, 1, current_timestamp)");
                // Waits one check period plus 2 s, which gives time for a push if the stopped
                // server still made one.
                Thread.Sleep(TouchPanel_action.delayMs + 2000);
                Assert.Equal(0, _conn.SelectInt("select count(*) from TOUCHPANEL_ACTION_DONE where ID = 2"));
            }
            finally
            {
                // Stopped again in finally in case an assertion failed first; stopping the
                // listener also ends the accept thread.
                serveur.stop();
                panel.Stop();
            }
        }

        [Fact]
        public void Counters_WithoutSerialDisplay_WriteTheCountToTheLog_AsPassagesComeIn()
        {
            // A new-style virtual counter 7 on reader 1.
            CompteurConfig nouveau = new CompteurConfig();
            nouveau.id = 7;
            nouveau.virtuel = true;
            nouveau.setLecteurs("1"); // no designation nor service, as a config.xml that leaves them out
            // The same counter in both config styles: the older list of serial numbers with reader
            // ids, and the CompteurConfig list.
            Action<ServeurConfig>[] styles =
            {
                c => { c.compteurVirtuel = true; c.serialCompteurComNumberList = "4"; c.compteursReaders = "1"; },
                c => { c.useCompteurConfigNew = true; c.compteursConfigList.compteurs.Add(nouveau); }
            };
            // The name each style writes in front of " : " and the count.
            string[] names = { "Compteur com4", "Compteur 7" };

            for (int i = 0; i < styles.Length; i++)
            {
                using (LogCapture log = new LogCapture())
                {
                    // The log capture starts before the server, so the first count line is caught.
                    ServeurCheckAcces serveur = startServeur(styles[i]);
                    try
                    {
                        // Today's accepted passages on reader 1 for service 1 must appear first,
                        // then that number plus 1 after one more check.
                        int count = _conn.SelectInt("select count(*) from PASSAGE where LECTEUR = 1 and SERVICE = 1 and REFUS = 0 and JOUR = current_date");
                        Assert.True(waitFor(() => log.text.Contains(names[i] + " : " + count), 5000), log.text);
                        checkAcces("1234501017", 1);
                        Assert.True(waitFor(() => log.text.Contains(names[i] + " : " + (count + 1)), 5000), log.text);
                    }
                    finally
                    {
                        serveur.stop();
                    }
                }
            }
        }
    }
}
