/*
 * Integration tests that drive the program's serial-port jobs from the device side. SerialStandIn
 * runs serialports.sh, which prints "ready" once the ports exist. For each plain port number it
 * opens COMn.device for writing, plus a background thread that collects what the program sends.
 * signals reads the RTS/DTR log written by the preloaded shim, and speed asks stty for the
 * program-side baud rate. SerialDevicesTests.run saves config.xml and several statics and empties
 * PASSAGE. It then starts the ports, the ServeurCheckAcces on Port, and optionally a panel as
 * reader 1 whose results collect in _results. Finally it restores everything. The tests write
 * device bytes and poll the results, the received bytes and the signals log with waitFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using QUAMERA;
using TouchPanel;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The stand-in serial ports of stubs/serial (serialports.sh) in the working folder: COMn for the program,
    /// COMn.device for the device's side, played here. The test host must run with
    /// LD_PRELOAD=stubs/serial/libptyioctl.so (see ptyioctl.c), which writes RTS/DTR changes to signals.log.
    /// </summary>
    public sealed class SerialStandIn : IDisposable
    {
        /// <summary>
        /// Relative to the working folder. The constructor exports its full path as
        /// SERIAL_SIGNALS_LOG and empties it.
        /// </summary>
        public const string SignalsLog = "signals.log";

        /// <summary>
        /// The bash process running serialports.sh. It keeps running while the ports are in use,
        /// and Dispose kills it.
        /// </summary>
        private readonly Process _process;
        /// <summary>
        /// Keyed by port number, and filled only for ports given without "=". write on a linked
        /// port therefore finds no entry and throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, FileStream> _writers = new Dictionary<int, FileStream>();
        /// <summary>
        /// Each list is appended to by its port's reader thread and copied by received. Both sides
        /// lock on the list itself.
        /// </summary>
        private readonly Dictionary<int, List<byte>> _received = new Dictionary<int, List<byte>>();

        /// <summary>
        /// Each number n becomes the spec "n", meaning COMn with its device side COMn.device.
        /// </summary>
        public SerialStandIn(params int[] ports)
            : this(Array.ConvertAll(ports, p => p.ToString()))
        {
        }

        /// <param name="ports">n: COMn and its device side COMn.device; "n=m": COMn linked to COMm</param>
        public SerialStandIn(params string[] ports)
        {
            // Fails at once if the shim is not preloaded, because signals would otherwise stay
            // empty and relay tests would fail later with a misleading message.
            Assert.True((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("libptyioctl.so"),
                "run the tests with LD_PRELOAD=<repo>/stubs/serial/libptyioctl.so");
            // Set before the script starts, so the child process inherits it. Emptying the file
            // makes signals show only the changes made during this instance.
            Environment.SetEnvironmentVariable("SERIAL_SIGNALS_LOG", Path.GetFullPath(SignalsLog));
            File.WriteAllText(SignalsLog, "");

            // The script is looked up in stubs/serial under the parent folder of the test database
            // folder. Its arguments are the output folder "." followed by the port specs.
            string script = Path.Combine(Path.GetDirectoryName(TestDatabase.DatabaseFolder()), "stubs", "serial", "serialports.sh");
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + script + "\" . " + string.Join(" ", ports));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            _process = Process.Start(psi);
            try
            {
                // Blocks until the script prints its first line. Any other line, or end of output,
                // fails here.
                Assert.Equal("ready", _process.StandardOutput.ReadLine());
                foreach (string port in ports)
                    if (!port.Contains("="))
                        openDevice(int.Parse(port));
            }
            catch
            {
                // If the constructor throws, the caller's using never gets the object, so the
                // process and any opened writers are released here before rethrowing.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// The device file is opened twice, once for writing and once for reading.
        /// FileShare.ReadWrite lets both handles coexist.
        /// </summary>
        private void openDevice(int port)
        {
            _writers[port] = new FileStream("COM" + port + ".device", FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            FileStream reader = new FileStream("COM" + port + ".device", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            List<byte> received = _received[port] = new List<byte>();
            // Appends every chunk the program sends, up to 4096 bytes per read. The loop ends when
            // Read returns 0, and an IOException ends it silently.
            Thread t = new Thread(() =>
            {
                byte[] buf = new byte[4096];
                try
                {
                    int n;
                    while ((n = reader.Read(buf, 0, buf.Length)) > 0)
                        lock (received) received.AddRange(new ArraySegment<byte>(buf, 0, n));
                }
                catch (IOException)
                {
                }
            });
            // A background thread does not keep the test host alive while it is blocked in Read.
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>the device sends these bytes to the program</summary>
        public void write(int port, byte[] data)
        {
            _writers[port].Write(data, 0, data.Length);
            // Flushing after each write hands the bytes to the port immediately instead of leaving
            // them in the FileStream buffer.
            _writers[port].Flush();
        }

        public void write(int port, string text)
        {
            // Encoding.ASCII turns any character above 127 into '?', so only ASCII frames can be
            // sent as text.
            write(port, Encoding.ASCII.GetBytes(text));
        }

        /// <summary>what the program has sent to the device so far, one char per byte</summary>
        public string received(int port)
        {
            // The copy is taken under the lock so the reader thread cannot change the list during
            // ToArray. The result holds everything received since the port was opened, which is
            // why the tests use Contains and EndsWith.
            lock (_received[port]) return Encoding.GetEncoding(28591).GetString(_received[port].ToArray());
        }

        /// <summary>RTS/DTR changes written by the shim: "COMn RTS=x DTR=y" lines</summary>
        public static string signals()
        {
            // FileShare.ReadWrite is needed because the shim may hold the log open for writing.
            // The whole log is read on each call, so earlier lines remain visible.
            using (FileStream fs = new FileStream(SignalsLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(fs).ReadToEnd();
        }

        /// <summary>speed the program has set on its side of the port</summary>
        public static string speed(int port)
        {
            // stty -F reports the current baud rate of COMn as a bare number. Trim removes the
            // trailing newline so the result compares with "1200" or "115200".
            ProcessStartInfo psi = new ProcessStartInfo("stty", "-F COM" + port + " speed");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
                return p.StandardOutput.ReadToEnd().Trim();
        }

        /// <summary>
        /// Writers are closed first. If the script is still running, kill sends it the default
        /// termination signal and both waits make sure it has ended before the next test creates
        /// ports.
        /// </summary>
        public void Dispose()
        {
            foreach (FileStream w in _writers.Values) w.Dispose();
            if (_process.HasExited) return;
            Process.Start("kill", _process.Id.ToString()).WaitForExit();
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// The jobs that talk over a COM port, through the real classes, the devices' sides played on the stand-in ports;
    /// the server object on loopback (or on a serial line) against the example site.
    /// </summary>
    [Collection("Database")]
    public class SerialDevicesTests : IClassFixture<TestDatabase>
    {
        /// <summary>
        /// TCP port put into SocketsParam.serverPort for the length of run, and restored
        /// afterwards.
        /// </summary>
        private const int Port = 14590;
        /// <summary>
        /// Dupont is the badge of the example site's individual 101 (DUPONT Jean). Inconnu yields
        /// Badge_Inconnu.
        /// </summary>
        private const string Dupont = "1234501017", Inconnu = "1234509991";

        private readonly DataConnectionMIVENIX _conn;
        /// <summary>
        /// Filled from the panel's result event, possibly on another thread, so every access goes
        /// through lock (_results).
        /// </summary>
        private readonly List<CheckAccesInfos> _results = new List<CheckAccesInfos>();

        public SerialDevicesTests(TestDatabase db)
        {
            _conn = db.ConnectToExampleSite();
        }

        /// <summary>
        /// the stand-in ports, the server object on Port with these settings and, when panel settings are given,
        /// the panel's controller started as the panel program starts it (reader 1), its results kept; the
        /// statics and config.xml (the server's, in this folder too) are put back after
        /// </summary>
        private void run(string[] ports, Action<ServeurConfig> serveurSettings, Action<TouchPanelCongig> panelSettings, Action<SerialStandIn, TouchPanelClientObject> test)
        {
            // The config file and the statics below are captured before anything changes them, so
            // the finally block can put them back.
            string configXml = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
            byte[] configBytes = File.ReadAllBytes(configXml);
            int port = SocketsParam.serverPort;
            TouchPanelCongig panelConfig = TouchPanelCongig.config;
            TouchPanelClientObject display = DisplayClass.tcObject;
            QUAMERAPaperStatut.PaperKOAction paperKO = QUAMERAPaperStatut.blockIfPaperKOCommon;
            ServeurCheckAcces serveur = null;
            TouchPanelClientObject tc = null;
            _results.Clear();
            // Clears the passage table so passages counts only what this run records.
            _conn.Exec("delete from PASSAGE");
            using (SerialStandIn com = new SerialStandIn(ports))
            {
                try
                {
                    // The server configuration is reloaded from config.xml, then the port and the
                    // test's settings are applied, all before the server object is built.
                    ServeurConfig.createFromXMLFile(true);
                    SocketsParam.serverPort = Port;
                    serveurSettings(ServeurConfig.config);
                    serveur = new ServeurCheckAcces();
                    if (panelSettings != null)
                    {
                        // Each run starts from a fresh panel config: loopback server, reader 1 and
                        // no relay. panelSettings is applied after these values and may override
                        // them.
                        TouchPanelCongig.config = new TouchPanelCongig();
                        TouchPanelCongig.config.serverIP = "127.0.0.1";
                        TouchPanelCongig.config.readerID = 1;
                        TouchPanelCongig.config.comNumberRelay = 0; // 1 by default
                        panelSettings(TouchPanelCongig.config);
                        tc = new TouchPanelClientObject();
                        DisplayClass.tcObject = tc;
                        // Registered before start so that no result is missed.
                        tc.EventOnCheckAccesResult += (s, e) => { lock (_results) _results.Add(e.checkAccesInfos); };
                        tc.start();
                        // The panel must have reached the state where it waits for a badge before
                        // the test starts sending input.
                        Assert.Equal(TouchPanelClientObject.State.waitingBadge, tc.programState);
                    }
                    test(com, tc);
                }
                finally
                {
                    // The panel is disposed before the server is stopped. Only after the pause is
                    // config.xml rewritten, so the asynchronous save cannot overwrite the restored
                    // file.
                    if (tc != null) tc.Dispose();
                    if (serveur != null) serveur.stop();
                    Thread.Sleep(300); // the panel saves the server's panel settings to config.xml asynchronously
                    File.WriteAllBytes(configXml, configBytes);
                    TouchPanelCongig.config = panelConfig;
                    DisplayClass.tcObject = display;
                    SocketsParam.serverPort = port;
                    QUAMERAPaperStatut.blockIfPaperKOCommon = paperKO;
                    // the panel's printer is a singleton: the next panel must not find this one
                    typeof(PrinterTouchPanel).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
                }
            }
        }

        /// <summary>the n-th access result of the panel (from 1)</summary>
        private CheckAccesInfos result(int n)
        {
            // Waits up to 15 seconds for at least n results. Results are numbered from 1 in the
            // order the event delivered them.
            Assert.True(TestDatabase.waitFor(() => { lock (_results) return _results.Count >= n; }, 15000), "no access result " + n);
            lock (_results) return _results[n - 1];
        }

        private int passages()
        {
            return _conn.SelectInt("select count(*) from PASSAGE");
        }

        [Fact]
        public void SerialBadgeReaders_SendTheBadgeToTheServer_AnInvalidBadgeIsNotSent()
        {
            // Badge reader 1 is on COM41, badge reader 2 (MyFare type) on COM42 and the handkey on
            // COM43.
            run(new[] { "41", "42", "43" }, s => { }, c =>
            {
                c.comNumberSerialBadgeReader = 41;
                c.comNumberSerialBadgeReader2 = 42;
                c.serialReader2Type = BadgeReaderType.proxMyFare;
                c.maxBadgeLenght = 10;
                c.comNumberHandkey = 43;
            }, (com, tc) =>
            {
                com.write(41, Dupont + "\r");
                Assert.Equal(codeAcces.Passage_Autorise, result(1).codeRetour);
                Assert.Contains("DUPONT", result(1).individu.NomPrenom);
                Assert.Equal(1, passages());

                // "12AB" is not accepted as a badge and gives Badge_Invalide as the second result.
                com.write(41, "12AB\r");
                Assert.Equal(codeAcces.Badge_Invalide, result(2).codeRetour);
                // The MyFare reader's badge is sent without a trailing "\r" and still produces the
                // third result.
                com.write(42, Inconnu);
                Assert.Equal(codeAcces.Badge_Inconnu, result(3).codeRetour);
                // The handkey line names individual 101, so the result carries DUPONT without any
                // badge number.
                com.write(43, "RECONNUEE ( 101)\r");
                Assert.Contains("DUPONT", result(4).individu.NomPrenom);
            });
            // A second run with the reader switched to the Korrigo type, which reads a binary
            // frame instead of a text line.
            run(new[] { "41" }, s => { }, c =>
            {
                c.comNumberSerialBadgeReader = 41;
                c.serialReaderType = BadgeReaderType.idcapt_korrigo;
            }, (com, tc) =>
            {
                // Korrigo frame: STX, 4 bytes, the UID 1234501017 big-endian, 1 byte, ETX
                com.write(41, new byte[] { 2, 0x10, 0x11, 0x12, 0x13, 0x49, 0x94, 0xFD, 0x99, 0x00, 3 });
                Assert.Contains("DUPONT", result(1).individu.NomPrenom);
            });
        }

        [Fact]
        public void SerialRelays_OpenOnAnAcceptedPassage_ForTheirDelay_NotOnARefusal()
        {
            // Relay 1 is on its own port COM44, and relay 2 shares COM41 with the badge reader.
            // Both are driven through RTS and open for 1000 ms.
            run(new[] { "41", "44" }, s => { }, c =>
            {
                c.comNumberSerialBadgeReader = 41;
                c.comNumberRelay = 44;
                c.openRelayDelay_ms = 1000;
                c.comNumberRelay2 = 41; // on the reader's port
                c.openRelay2Delay_ms = 1000;
            }, (com, tc) =>
            {
                com.write(41, Inconnu + "\r");
                Assert.Equal(codeAcces.Badge_Inconnu, result(1).codeRetour);
                // The refusal gets 300 ms to act, then no port may have raised RTS.
                Thread.Sleep(300);
                Assert.DoesNotContain("RTS=1", SerialStandIn.signals());

                com.write(41, Dupont + "\r");
                Assert.Equal(codeAcces.Passage_Autorise, result(2).codeRetour);
                Assert.True(TestDatabase.waitFor(() => SerialStandIn.signals().Contains("COM44 RTS=1") && SerialStandIn.signals().Contains("COM41 RTS=1"), 2000));
                // Taken only after both RTS=1 lines were seen, so the measured interval is shorter
                // than the real opening. The check therefore allows a lower bound of 800 ms for
                // the 1000 ms delay.
                DateTime opened = DateTime.Now;
                // Right after opening, neither relay may have closed yet.
                Assert.DoesNotContain("RTS=0", SerialStandIn.signals());
                Assert.True(TestDatabase.waitFor(() => SerialStandIn.signals().Contains("COM44 RTS=0") && SerialStandIn.signals().Contains("COM41 RTS=0"), 3000));
                Assert.True((DateTime.Now - opened).TotalMilliseconds > 800);
            });
        }

        [Fact]
        public void SerialCounter_AndPosDisplay_ReceiveTheCountAndTheResult()
        {
            run(new[] { "45", "46" }, s => { }, c =>
            {
                // Reader 3 is used because its passages are counted. The counter is on COM45 and
                // the customer display on COM46.
                c.readerID = 3; // the gate: its passages are counted
                c.comNumberCompteur = 45;
                c.afficheurCom = 46;
            }, (com, tc) =>
            {
                // The counter's port is set to 1200 baud.
                Assert.Equal("1200", SerialStandIn.speed(45));
                // At start the display shows two 20-character lines: "Passer votre badge" padded
                // with two spaces, then 20 spaces.
                Assert.True(TestDatabase.waitFor(() => com.received(46).Contains("\u001bFPasser votre badge  " + new string(' ', 20) + "\r"), 2000));

                tc.DoOnNewBadge(Dupont, false);
                CheckAccesInfos ca = result(1);
                Assert.Equal(codeAcces.Passage_Autorise, ca.codeRetour);
                Assert.Equal(1, ca.countPassageOnService);
                // After one passage the counter frame ends with 0001. The server counter test sees
                // 0000 with no passage and then 0001.
                Assert.True(TestDatabase.waitFor(() => com.received(45).EndsWith("\u00020C0001\u0003"), 2000), com.received(45));
                // After a form feed, the display shows the name padded to 20 characters ("DUPONT
                // Jean" plus 9 spaces) and the reader name "Portail" plus 13 spaces.
                Assert.True(TestDatabase.waitFor(() => Regex.IsMatch(com.received(46), "\f\u001bFDUPONT Jean {9}Portail {13}\r"), 2000), com.received(46));
            });
        }

        [Fact]
        public void SerialCommand_Commands_Act_AndTheResultIsSentBack()
        {
            // Commands arrive on COM47, and the relay on COM48 opens for 300 ms after an accepted
            // passage.
            run(new[] { "47", "48" }, s => { }, c =>
            {
                c.serialCommandCom = 47;
                c.comNumberRelay = 48;
                c.openRelayDelay_ms = 300;
            }, (com, tc) =>
            {
                com.write(47, "BADGE;" + Dupont + "\r");
                Assert.Equal(codeAcces.Passage_Autorise, result(1).codeRetour);
                // The reply line carries the code as an integer and its text. Its second field
                // goes 1 and then 2 over the two commands that get a reply.
                Assert.True(TestDatabase.waitFor(() => com.received(47).Contains("RESULT;1;" + (int)codeAcces.Passage_Autorise + ";Passage autoris?\r"), 2000), com.received(47));
                Assert.True(TestDatabase.waitFor(() => SerialStandIn.signals().Contains("COM48 RTS=0"), 2000));

                // This command ends with "\n" instead of "\r", and is still taken as a complete
                // command.
                com.write(47, "INDIVIDU;101\n");
                CheckAccesInfos manual = result(2);
                Assert.Contains("DUPONT", manual.individu.NomPrenom);
                Assert.True(TestDatabase.waitFor(() => com.received(47).Contains("RESULT;2;" + (int)manual.codeRetour + ";"), 2000), com.received(47));

                // forced refusal and let-pass: their technical badge goes to the server; no result is sent back for them
                com.write(47, "FORCERREFUS\r");
                Assert.Equal(Badge.GetBadgeForcerRefusOK(), result(3).inputInfos.badge);
                com.write(47, "LAISSERPASSER\r");
                Assert.Equal(Badge.GetBadgeLaisserPasserOK(), result(4).inputInfos.badge);
                com.write(47, "OPENRELAY;1\r");
                // The first RTS=1 on COM48 came from the accepted badge. OPENRELAY;1 must raise it
                // a second time.
                Assert.True(TestDatabase.waitFor(() => Regex.Matches(SerialStandIn.signals(), "COM48 RTS=1").Count == 2, 2000), SerialStandIn.signals());
                Assert.DoesNotContain("RESULT;3", com.received(47));
                // the server's check of a technical badge leaves no transaction open on the reader's row
                _conn.Exec("update LECTEUR set DESIGNATION = DESIGNATION where ID = 1");
            });
        }

        [Fact]
        public void SerialPrinter_BarcodeTicketOfAForgottenBadge()
        {
            // Gives individual 101 the forgotten-badge code '1234' with at most 5 uses.
            // checkAccesBadgeOublieIndividu later passes that same code.
            _conn.Exec("update INDIVIDU set BADGE_OUBLI_PASS = '1234', BADGE_OUBLI_N_MAX = 5 where ID = 101");
            run(new[] { "49" }, s => { }, c =>
            {
                c.printerCom = 49;
                c.ticketTitre = "CANTINE";
                c.printTicketPassage = true;
                c.printerPaperEnd = (int)QUAMERAPaperStatut.PaperKOAction.block;
            }, (com, tc) =>
            {
                // the printer answers each paper status request (10 04 04): 18 paper in
                bool stop = false;
                // Counts the paper status requests seen so far and answers each new one once with
                // the byte 18. It polls every 10 ms until stop is set in the finally block.
                Thread printer = new Thread(() =>
                {
                    int answered = 0;
                    while (!stop)
                    {
                        if (Regex.Matches(com.received(49), "\u0010\u0004\u0004").Count > answered)
                        {
                            answered++;
                            com.write(49, new byte[] { 18 });
                        }
                        Thread.Sleep(10);
                    }
                });
                printer.IsBackground = true;
                printer.Start();
                try
                {
                    // The printer's port is set to 115200 baud.
                    Assert.Equal("115200", SerialStandIn.speed(49));
                    tc.checkAccesBadgeOublieIndividu(101, "1234", true);
                    CheckAccesInfos ticket = result(1);
                    Assert.Equal(codeAcces.Print_codeBarre, ticket.codeRetour);
                    // The barcode digits are codeBarre parsed to long, so leading zeros would be
                    // dropped. A NUL follows them.
                    Assert.True(TestDatabase.waitFor(() => com.received(49).Contains("Ticket badge") && com.received(49).Contains("\u001dk\u0005" + long.Parse(ticket.codeBarre) + "\0"), 2000), com.received(49));
                }
                finally
                {
                    stop = true;
                }
            });
        }

        [Fact]
        public void PanelOnASerialLine_ItsAccessCheckGoesThroughTheServersSerialPort()
        {
            // "50=51" links COM50 to COM51 with no device side. The server listens on COM50 and
            // the panel sends its checks over COM51.
            run(new[] { "50=51" }, s => s.serialReaderComNumberList = "50", c =>
            {
                c.serverAccesType = ServerAccesType.serial;
                c.comNumberServerAcces = 51;
            }, (com, tc) =>
            {
                tc.DoOnNewBadge(Dupont, false);
                CheckAccesInfos ca = result(1);
                Assert.Equal(codeAcces.Passage_Autorise, ca.codeRetour);
                Assert.Contains("DUPONT", ca.individu.NomPrenom);
                Assert.Equal(1, passages());
            });
        }

        [Fact]
        public void ServerCounter_OnASerialDisplay_ShowsThePassagesOfItsReaders()
        {
            // No panel is started (panelSettings is null, so tc is null). The server itself drives
            // a counter on COM52 for reader 1.
            run(new[] { "52" }, s =>
            {
                s.serialCompteurComNumberList = "52";
                s.compteursReaders = "1";
            }, null, (com, tc) =>
            {
                Assert.Equal("1200", SerialStandIn.speed(52));
                Assert.True(TestDatabase.waitFor(() => com.received(52).EndsWith("\u00020C0000\u0003"), 4000), com.received(52));
                // A direct socket client checks Dupont on reader 1, which records a passage and
                // raises the counter from 0000 to 0001.
                using (ClientSocket client = new ClientSocket("127.0.0.1"))
                    Assert.Equal(codeAcces.Passage_Autorise, client.checkAcces(new SendCheckAccesInfo(Dupont, 1)).codeRetour);
                Assert.True(TestDatabase.waitFor(() => com.received(52).EndsWith("\u00020C0001\u0003"), 4000), com.received(52));
            });
        }
    }
}
