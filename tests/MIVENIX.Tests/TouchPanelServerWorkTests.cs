/*
 * Drives the panel controller, TouchPanelClientObject, against a ServeurCheckAcces built in the
 * test process on its own loopback port and against the example site with two photographed
 * individuals. xUnit builds a new instance for each test, so the constructor and Dispose run
 * around every test. The constructor seeds the database once per fixture, clears passages and
 * actions, saves config.xml and removes the panel's files. Each test calls start to build the
 * server and a fresh controller. Dispose stops both, then restores config.xml, the static panel
 * config and the port. Access results arrive through EventOnCheckAccesResult into a queue that
 * badge() reads, so the checks, which run on the controller's threads, become sequential steps in
 * the test.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using MIVENIX.Status;
using QUAMERA;
using TouchPanel;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The panel's work with the server beyond the access check (offline mode, photos, individuals list, server
    /// actions and updates, listener commands, file and message sent), through the panel's controller started as
    /// the panel program starts it, against the server object on loopback and the example site.
    /// </summary>
    [Collection("Database")]
    public class TouchPanelServerWorkTests : IClassFixture<TestDatabase>, IDisposable
    {
        /// <summary>
        /// A port of its own, different from the default SocketsParam.serverPort and from the 14560
        /// used by TouchPanelControllerTests.
        /// </summary>
        private const int Port = 14510;
        /// <summary>
        /// Dupont is the example site's badge for individual 101; Inconnu matches no individual.
        /// </summary>
        private const string Dupont = "1234501017", Inconnu = "1234509991";
        /// <summary>
        /// These names are relative to the application folder and cover both files and folders.
        /// Deleting them before and after each test stops a loaded list, a cached photo or a
        /// secours passage from carrying over into the next test.
        /// </summary>
        private static readonly string[] PanelFiles = { "passagesSecours.txt", "listIndividus.obj", "photo", "download", "MAJ", "control", "badges.txt", "individus.txt" };

        private readonly TestDatabase _db;
        private readonly DataConnectionMIVENIX _conn;
        /// <summary>
        /// These values are captured when the instance is built, before start changes the static
        /// config and port, so Dispose can put them back.
        /// </summary>
        private readonly string _configXml = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
        private readonly byte[] _configBytes;
        private readonly int _port = SocketsParam.serverPort;
        private readonly TouchPanelCongig _config = TouchPanelCongig.config;
        /// <summary>
        /// Filled by the controller's result event; the tests take from it in badge().
        /// </summary>
        private readonly BlockingCollection<CheckAccesInfos> _results = new BlockingCollection<CheckAccesInfos>();
        private ServeurCheckAcces _serveur;
        private TouchPanelClientObject _tc;

        public TouchPanelServerWorkTests(TestDatabase db)
        {
            _db = db;
            _conn = db.Connect();
            // Individual 101 serves as the marker that the fixture's database is already seeded.
            // The example site and the photo data are added only once, and the later tests of the
            // fixture reuse them.
            if (_conn.SelectInt("select count(*) from INDIVIDU where ID = 101") == 0)
            {
                foreach (string sql in TestDatabase.ReadScript("exemple.sql"))
                    _conn.Exec(sql);
                // reader 1 shows photos; DUPONT (101) and MARTIN (102) have one
                _conn.Exec("update LECTEUR set DISPLAY_PHOTO = 1 where ID = 1");
                // With MARTIN, the loaded lists hold two individuals, which the list and photo
                // counts of the tests rely on.
                _conn.Exec("insert into INDIVIDU (ID, BADGE, NOM, PRENOM, STATUT, REGIME, DIVISION) values (102, 102, 'MARTIN', 'Paul', 1, 1, 1)");
                // Photos live in the separate photo database, written through photo(). The date
                // stored with a photo later forms part of the cached file's name.
                photo("insert into PHOTO (INDIVIDU, PHOTO, DATE_PHOTO) values (@i, @p, @d)", 101, new byte[] { 1, 2, 3 }, new DateTime(2026, 1, 15, 10, 30, 0));
                photo("insert into PHOTO (INDIVIDU, PHOTO, DATE_PHOTO) values (@i, @p, @d)", 102, new byte[] { 7, 8 }, new DateTime(2026, 1, 15, 10, 30, 0));
            }
            // Cleared before every test, so passage counts start at zero and no action left by an
            // earlier test gets answered.
            _conn.Exec("delete from PASSAGE");
            _conn.Exec("delete from TOUCHPANEL_ACTION");
            // config.xml is saved before any server object is built, because the server's config
            // may rewrite it. Dispose writes these bytes back.
            _configBytes = File.Exists(_configXml) ? File.ReadAllBytes(_configXml) : null;
            deletePanelFiles();
        }

        private void photo(string sql, int indiv, byte[] bytes, DateTime date)
        {
            using (FbConnection c = new FbConnection(TestDatabase.ConnectionString(_db.PhotoFile)))
            {
                c.Open();
                using (FbCommand cmd = new FbCommand(sql, c))
                {
                    cmd.Parameters.AddWithValue("@i", indiv);
                    cmd.Parameters.AddWithValue("@p", bytes);
                    cmd.Parameters.AddWithValue("@d", date);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Names that are folders (photo, download, MAJ) are deleted recursively first. File.Delete
        /// then covers the plain files, and it does not throw when the file is missing.
        /// </summary>
        private static void deletePanelFiles()
        {
            foreach (string f in PanelFiles)
            {
                string path = QUAMERAFileNameFunctions.AddToApplicationPath(f);
                if (Directory.Exists(path)) Directory.Delete(path, true);
                File.Delete(path);
            }
        }

        /// <summary>server object on Port, and the panel of reader 1 with these settings, started</summary>
        private void start(Action<TouchPanelCongig> settings)
        {
            // The port is set before the server object is built, so the server listens on Port.
            ServeurConfig.createFromXMLFile(true);
            SocketsParam.serverPort = Port;
            _serveur = new ServeurCheckAcces();
            // A new config replaces the static one. The server address and reader 1 are set first,
            // so that a test's settings callback can still override them.
            TouchPanelCongig.config = new TouchPanelCongig();
            TouchPanelCongig.config.serverIP = "127.0.0.1";
            TouchPanelCongig.config.readerID = 1;
            settings(TouchPanelCongig.config);
            _tc = new TouchPanelClientObject();
            // The handler is attached before start, so no result of this controller can be missed.
            _tc.EventOnCheckAccesResult += (s, e) => _results.Add(e.checkAccesInfos);
            _tc.start();
            Assert.Equal(TouchPanelClientObject.State.waitingBadge, _tc.programState);
        }

        /// <summary>
        /// The controller is disposed before the server stops. The sleep leaves time for an
        /// asynchronous save of config.xml, which would otherwise overwrite the restored bytes.
        /// </summary>
        public void Dispose()
        {
            if (_tc != null) _tc.Dispose();
            if (_serveur != null) _serveur.stop();
            Thread.Sleep(300); // config.xml may be saved asynchronously after the server's config
            if (_configBytes != null) File.WriteAllBytes(_configXml, _configBytes);
            deletePanelFiles();
            TouchPanelCongig.config = _config;
            SocketsParam.serverPort = _port;
        }

        /// <summary>badge given as the window gives it; the result, once the panel waits again</summary>
        private CheckAccesInfos badge(string b)
        {
            // The badge is passed as the window passes it (false as the second argument). The
            // method waits up to 15 s for a result, then up to 5 s for the waitingBadge state, so
            // the next badge never arrives in the middle of a check.
            _tc.DoOnNewBadge(b, false);
            CheckAccesInfos ca;
            Assert.True(_results.TryTake(out ca, 15000), "no result for " + b);
            Assert.True(TestDatabase.waitFor(() => _tc.programState == TouchPanelClientObject.State.waitingBadge, 5000));
            return ca;
        }

        /// <summary>
        /// Reflection on public or non-public instance members. If the name is a method, it is
        /// called with args; otherwise the field's value is returned. Examples: member(f,
        /// "labelNSecours") reads a field, and member(f, "buttonSecoursExport_Click", null,
        /// EventArgs.Empty) runs the click handler with a null sender.
        /// </summary>
        private static object member(object o, string name, params object[] args)
        {
            BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            MethodInfo m = o.GetType().GetMethod(name, f);
            return m != null ? m.Invoke(o, args) : o.GetType().GetField(name, f).GetValue(o);
        }

        /// <summary>last RTS state written for the relay's stand-in port COM43</summary>
        private static string rts()
        {
            // Lines are scanned from the last one back, so the newest state wins. The character at
            // index 10 comes right after the 10-character prefix "COM43 RTS=", giving "1" or "0",
            // and the method returns "" if nothing was written yet.
            string[] lines = SerialStandIn.signals().Split('\n');
            for (int i = lines.Length - 1; i >= 0; i--)
                if (lines[i].StartsWith("COM43 RTS="))
                    return lines[i].Substring(10, 1);
            return "";
        }

        /// <summary>
        /// Returns the name of the single file matching "&lt;indiv&gt;.*.jpg" in the individual's
        /// photo folder. Otherwise it returns the count, for example "0 files" or "2 files", so a
        /// failed assertion shows what was found.
        /// </summary>
        private static string photoFile(int indiv)
        {
            string dir = PhotosPath.dir(indiv);
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, indiv + ".*.jpg") : new string[0];
            return files.Length == 1 ? Path.GetFileName(files[0]) : files.Length + " files";
        }

        [Fact]
        public void Secours_SwitchedOnWhileTheServerIsAway_CountedOnTheForm_ExportedFromTheFormOnceReconnected()
        {
            // In secours mode, only individuals of the loaded list are accepted, with at most one
            // passage each.
            start(c => { c.secoursOnlyIndivInList = true; c.secoursNPassageMaxIndividu = 1; });
            // The list is loaded while the server is still up, so the offline checks have
            // individuals to compare against.
            _tc.loadListIndividusSynch(true, true, null);
            BlockingCollection<bool> connected = new BlockingCollection<bool>();
            _tc.eventServerConnected += v => connected.Add(v);

            // Once the server stops, a check answers ServerNotConnected, and eventServerConnected
            // must report false within 1 s.
            _serveur.stop();
            _serveur = null;
            Assert.Equal(codeAcces.ServerNotConnected, badge(Inconnu).codeRetour);
            bool c1;
            Assert.True(connected.TryTake(out c1, 1000) && !c1);

            // the config form's switch, once SecoursConfigForm and the date are confirmed
            TouchPanelCongig.config.secoursMode = true;
            _tc.setSecoursMode();
            // In offline mode the panel decides for itself. DUPONT passes, the unknown badge is
            // refused, and a second DUPONT passage exceeds the limit of one and gets Deja_Passe.
            Assert.Equal(codeAcces.Passage_Autorise, badge(Dupont).codeRetour);
            Assert.Equal(codeAcces.Badge_Inconnu, badge(Inconnu).codeRetour);
            Assert.Equal(codeAcces.Deja_Passe, badge(Dupont).codeRetour);

            // the server comes back: the panel finds it by itself (ConnectToServer, every 10 s)
            _serveur = new ServeurCheckAcces();
            Assert.True(connected.TryTake(out c1, 25000) && c1, "not reconnected");
            Assert.Equal(0, _conn.SelectInt("select count(*) from PASSAGE"));

            TouchPanelCongig.config.secoursMode = false;
            _tc.setSecoursMode();
            // The form counts the one stored secours passage. The export handler sets the count to
            // 0 and sets the form's action to secours.
            using (ConfigForm f = new ConfigForm(_tc))
            {
                f.Show();
                Label labelNSecours = (Label)member(f, "labelNSecours");
                Assert.Equal("1", labelNSecours.Text);
                member(f, "buttonSecoursExport_Click", null, EventArgs.Empty);
                Assert.Equal("0", labelNSecours.Text);
                Assert.Equal(ConfigForm.Action.secours, f.action);
            }
            // After the export, the passage must reach the database as a non-refused passage of
            // 101 within 10 s.
            Assert.True(TestDatabase.waitFor(() => _conn.SelectInt("select count(*) from PASSAGE where INDIVIDU = 101 and REFUS = 0") == 1, 10000),
                "secours passage not imported");
        }

        [Fact]
        public void Photo_FetchedWithTheResult_CachedWhileItsDateHolds_BulkLoadCancellable_OrphansDeleted()
        {
            // The first check brings the photo bytes with the result and caches them as a file
            // whose name holds the individual and the photo's date.
            start(c => { });
            CheckAccesInfos ca = badge(Dupont);
            Assert.Equal(new byte[] { 1, 2, 3 }, ca.individu.photo);
            Assert.Equal("101.15-01-2026-10h30.jpg", photoFile(101));

            // new bytes, same date: the cached photo is shown, not fetched; a new date fetches it again
            photo("update PHOTO set PHOTO = @p, DATE_PHOTO = @d where INDIVIDU = @i", 101, new byte[] { 4, 5 }, new DateTime(2026, 1, 15, 10, 30, 0));
            _conn.Exec("delete from PASSAGE");
            Thread.Sleep(2100); // same badge within 2 s is ignored
            // New bytes with the same date: the cached bytes are still returned, because the cache
            // is kept while the date matches.
            Assert.Equal(new byte[] { 1, 2, 3 }, badge(Dupont).individu.photo);
            photo("update PHOTO set PHOTO = @p, DATE_PHOTO = @d where INDIVIDU = @i", 101, new byte[] { 4, 5 }, new DateTime(2026, 2, 1, 8, 0, 0));
            _conn.Exec("delete from PASSAGE");
            Thread.Sleep(2100);
            // A new date makes the panel fetch the photo again and replace the file, whose name
            // now carries the new date.
            Assert.Equal(new byte[] { 4, 5 }, badge(Dupont).individu.photo);
            Assert.Equal("101.01-02-2026-08h00.jpg", photoFile(101));

            // bulk load, cancelled after the first photo as the config form's Annuler does, then whole
            Directory.Delete(PhotosPath.dir(), true);
            bool photos = false;
            // The first progress message beginning "Chargement des photos" only marks that the
            // photo phase has started. The next callback sets stopLoadPhoto, so exactly one .jpg
            // file must remain.
            _tc.loadAllPhotosToFile((max, pos, msg) =>
            {
                if (msg != null && msg.StartsWith("Chargement des photos")) photos = true;
                else if (photos) _tc.stopLoadPhoto.Set();
                return true;
            });
            Assert.Single(Directory.GetFiles(PhotosPath.dir(), "*.jpg", SearchOption.AllDirectories));
            // With no callback, the load runs to the end and writes MARTIN's photo as well, which
            // makes two.
            _tc.loadAllPhotosToFile(null);
            Assert.Equal("102.15-01-2026-10h30.jpg", photoFile(102));
            Assert.Equal(2, _tc.getCountPhotos());

            // A photo of individual 999, which is in no list, is an orphan.
            // deletePhotosWithoutIndividu removes exactly it, and the count stays at 2.
            Directory.CreateDirectory(PhotosPath.dir(999));
            File.WriteAllBytes(Path.Combine(PhotosPath.dir(999), "999.15-01-2026-10h30.jpg"), new byte[] { 9 });
            Assert.Equal(1, _tc.deletePhotosWithoutIndividu());
            Assert.Equal(2, _tc.getCountPhotos());
        }

        [Fact]
        public void Individus_FromTheServer_WithOrWithoutPhotoFlag_ByTheTextFile_FromTheCacheWhenTheServerIsAway_BadgesFile()
        {
            // Maps a physical badge number to individual 101. The constructor does not clear
            // BADGE, so the finally block deletes the row.
            _conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU, TYPE_BADGE) values (101, '04A1B2C3', 101, 0)");
            try
            {
                start(c => c.loadFichierBadgesfromServeur = true);
                ManualResetEvent badgesLoaded = new ManualResetEvent(false);
                AutoResetEvent listLoaded = new AutoResetEvent(false);
                _tc.loadFichierBadgesEnded += (s, e) => badgesLoaded.Set();
                _tc.loadListIndividuEnded += (s, e) => listLoaded.Set();

                // The first argument decides whether photo flags are loaded: false leaves 101
                // without a photo, and true marks the photo.
                _tc.loadListIndividusSynch(false, true, null);
                Assert.False(_tc.listIndividus.getIndividu(101).havePhoto());
                _tc.loadListIndividusSynch(true, true, null);
                Assert.True(_tc.listIndividus.getIndividu(101).havePhoto());
                Assert.Equal(2, _tc.listIndividus.count);
                Assert.True(badgesLoaded.WaitOne(15000), "badges file not loaded");
                // The badges file from the server must resolve the physical number to individual
                // 101.
                Assert.Equal(101, BadgesTable.GetBadgeNumFromTableBadge("04A1B2C3"));

                TouchPanelCongig.config.loadListIndividuFromServeurWithMethodTextFile = true;
                // The list is nulled before each asynchronous load, so the assertions read only
                // the newly loaded list.
                _tc.listIndividus = null;
                _tc.loadListIndividus(false, true, true, null);
                Assert.True(listLoaded.WaitOne(15000));
                Assert.Contains("DUPONT", _tc.listIndividus.getIndividu(101).NomPrenom);

                // server away: the list comes from listIndividus.obj, as at the window's start
                TouchPanelCongig.config.loadListIndividuFromServeurWithMethodTextFile = false;
                _serveur.stop();
                _serveur = null;
                _tc.listIndividus = null;
                _tc.loadListIndividus(true, true, true, null);
                Assert.True(listLoaded.WaitOne(15000));
                Assert.Equal(2, _tc.listIndividus.count);
            }
            finally
            {
                _conn.Exec("delete from BADGE");
            }
        }

        [Fact]
        public void ServerActions_AskedEvery10s_ActedOn_UpdateFilesFromTheServer_RestartSignalled()
        {
            // Queued for reader 1 before start. With serveurAction on, the panel must find it in
            // its periodic check, which is why the wait lasts up to 25 s, and act on it by loading
            // the list, as the assertion message says.
            _conn.Exec("insert into TOUCHPANEL_ACTION (ID, \"ACTION\", LECTEUR, \"dateheure_ask\") values (1, 2, 1, current_timestamp)");
            string majFile = QUAMERAFileNameFunctions.AddToApplicationPath("MAJ/maj_test.txt");
            try
            {
                AutoResetEvent listLoaded = new AutoResetEvent(false);
                BlockingCollection<RestartAction> restarts = new BlockingCollection<RestartAction>();
                start(c => c.serveurAction = true);
                _tc.loadListIndividuEnded += (s, e) => listLoaded.Set();
                // the window: signalRestart(e.restartAction), then the program restarts with what getRestartAction gives
                _tc.eventRestartAppli += (s, e) => { TouchPanelProcessControl.signalRestart(e.restartAction); restarts.Add(TouchPanelProcessControl.getRestartAction()); };

                Assert.True(listLoaded.WaitOne(25000), "ACTION_LOAD_INDIVIDU not asked and acted on");
                Assert.Equal(1, _conn.SelectInt("select count(*) from TOUCHPANEL_ACTION_DONE where ID = 1"));

                // With no pending action, checkActionToDo must return within 1.5 s.
                DateTime t0 = DateTime.Now;
                _tc.checkActionToDo(); // nothing to do: answered at once
                Assert.True((DateTime.Now - t0).TotalMilliseconds < 1500, "no answer when there is no action");

                // Going by the assertions: action 1 makes MARTIN's photo arrive on disk, action 3
                // asks for a restart with an update from the server, and action 4 asks for a plain
                // restart.
                _conn.Exec("insert into TOUCHPANEL_ACTION (ID, \"ACTION\", LECTEUR, \"dateheure_ask\") values (2, 1, 1, current_timestamp)");
                _tc.checkActionToDo();
                Assert.Equal("102.15-01-2026-10h30.jpg", photoFile(102));

                RestartAction r;
                // The server's MAJ folder must exist, even empty, before the update action is
                // asked.
                Directory.CreateDirectory(Path.GetDirectoryName(majFile)); // the server's MAJ folder, empty
                _conn.Exec("insert into TOUCHPANEL_ACTION (ID, \"ACTION\", LECTEUR, \"dateheure_ask\") values (3, 3, 1, current_timestamp)");
                _tc.checkActionToDo();
                Assert.True(restarts.TryTake(out r, 1000) && r == RestartAction.majfromserveur);
                _conn.Exec("insert into TOUCHPANEL_ACTION (ID, \"ACTION\", LECTEUR, \"dateheure_ask\") values (4, 4, 1, current_timestamp)");
                _tc.checkActionToDo();
                Assert.True(restarts.TryTake(out r, 1000) && r == RestartAction.restart);
                // After the restart signals, the controller is still waiting for badges.
                Assert.Equal(TouchPanelClientObject.State.waitingBadge, _tc.programState);

                // files of the server's MAJ folder, loaded into download (config form "Charger les fichiers du serveur")
                File.WriteAllText(majFile, "mise à jour");
                // loadFilesFromServeur copies what is in the server's MAJ folder into the panel's
                // download folder.
                Assert.True(_tc.loadFilesFromServeur());
                Assert.Equal("mise à jour", File.ReadAllText(QUAMERAFileNameFunctions.AddToApplicationPath("download/maj_test.txt")));
            }
            finally
            {
                // Only the file is deleted here; Dispose removes the MAJ folder itself through
                // PanelFiles.
                File.Delete(majFile);
            }
        }

        [Fact]
        public void Listener_RelaysForcedOpenThenClosed_ActiveAgain_StopServerEndsIt()
        {
            using (SerialStandIn com = new SerialStandIn(43))
            {
                // The relay is on COM43 with a 300 ms opening, and SerialStandIn(43) records the
                // RTS lines that rts() reads.
                start(c => { c.comNumberRelay = 43; c.openRelayDelay_ms = 300; });
                // Port 0 lets the system choose a free port, which is read back through
                // LocalEndpoint.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                // run is set to true first, so the test can show that STOP_SERVER sets it back to
                // false.
                TCPServeurOnTP.run = true;
                try
                {
                    // as the server's TCPClientTP sends a command, and TCPServeurOnTP hands the connection to ManageClient
                    Func<CheckAccesCommand.Command, TreatCommandAction> send = cmd =>
                    {
                        using (TcpClient client = new TcpClient())
                        {
                            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                            client.GetStream().Write(new byte[] { (byte)cmd, (byte)CheckAccesCommand.Command.QUIT }, 0, 2);
                            using (TcpClient accepted = listener.AcceptTcpClient())
                                return new ManageClient(accepted, _tc).waitCommand();
                        }
                    };

                    // When forced open, RTS goes to 1 and stays there past the 300 ms delay, and
                    // openRelay changes nothing.
                    Assert.Equal(TreatCommandAction.quit, send(CheckAccesCommand.Command.RELAYS_ALWAYS_OPEN));
                    Assert.True(TestDatabase.waitFor(() => rts() == "1", 3000), SerialStandIn.signals());
                    Thread.Sleep(600); // longer than openRelayDelay_ms: still open
                    _tc.openRelay(); // forced: an opening does nothing
                    Assert.Equal("1", rts());

                    // When forced closed, RTS goes to 0. The length of the recorded signals stays
                    // the same after openRelay, which proves that nothing was written.
                    send(CheckAccesCommand.Command.RELAYS_ALWAYS_CLOSE);
                    Assert.True(TestDatabase.waitFor(() => rts() == "0", 3000), SerialStandIn.signals());
                    int changes = SerialStandIn.signals().Length;
                    _tc.openRelay();
                    Thread.Sleep(600);
                    Assert.Equal(changes, SerialStandIn.signals().Length);

                    // Back to normal: only the signals written after the close are searched, and
                    // they must hold an opening followed by a final 0.
                    send(CheckAccesCommand.Command.RELAYS_ACTIVE);
                    _tc.openRelay(); // normal again: opened, then closed after openRelayDelay_ms
                    Assert.True(TestDatabase.waitFor(() => SerialStandIn.signals().Substring(changes).Contains("RTS=1") && rts() == "0", 3000),
                        SerialStandIn.signals());

                    Assert.Equal(TreatCommandAction.stopServer, send(CheckAccesCommand.Command.STOP_SERVER));
                    Assert.False(TCPServeurOnTP.run);
                }
                finally
                {
                    // The controller is disposed here, before the using block disposes
                    // SerialStandIn. Setting _tc to null keeps Dispose from disposing it a second
                    // time.
                    listener.Stop();
                    _tc.Dispose();
                    _tc = null;
                }
            }
        }

        [Fact]
        public void FileFromTheConfigForm_ReachesTheServer_MessageReachesItsLog()
        {
            string file = QUAMERAFileNameFunctions.AddToApplicationPath("envoi_test.txt");
            // The file sent by the panel must appear under the server's
            // fichiers_envoyés_par_touchpanel folder.
            string received = QUAMERAFileNameFunctions.AddToApplicationPath("fichiers_envoyés_par_touchpanel/envoi_test.txt");
            BlockingCollection<string> log = new BlockingCollection<string>();
            // Every console line is queued until the handler is removed in the finally block.
            EventMessage onLine = line => log.Add(line);
            QUAMERAConsole.onNewLine += onLine;
            try
            {
                start(c => { });
                File.WriteAllText(file, "fichier du panel");
                BlockingCollection<QUAMERATimeOutThreadAction.EndedEventArgs> ended = new BlockingCollection<QUAMERATimeOutThreadAction.EndedEventArgs>();
                // The ended event reports the outcome. When endedOK is false, erreur becomes the
                // assertion message.
                SendFileAsynch send = new SendFileAsynch(file); // as ConfigForm.sendFileAsynch
                send.ended += (s, e) => ended.Add(e);
                send.execute();
                QUAMERATimeOutThreadAction.EndedEventArgs result;
                Assert.True(ended.TryTake(out result, 15000));
                Assert.True(result.endedOK(), result.erreur);
                Assert.Equal("fichier du panel", File.ReadAllText(received));

                _tc.sendMessageToServeur("message du panel de test");
                string line;
                // Lines are taken until the message appears, with up to 10 s of waiting for each
                // line, so earlier server lines are skipped.
                do
                {
                    Assert.True(log.TryTake(out line, 10000), "message not in the server's log");
                } while (!line.Contains("message du panel de test"));
            }
            finally
            {
                QUAMERAConsole.onNewLine -= onLine;
                File.Delete(file);
                File.Delete(received);
            }
        }
    }
}
