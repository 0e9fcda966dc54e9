using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using QUAMERA;
using TouchPanel;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The panel's controller (TouchPanelClientObject) without a window, started as the panel program starts it,
    /// against the server object on loopback and the example site (reader 1 Self, DUPONT badge 1234501017).
    /// </summary>
    [Collection("Database")]
    public class TouchPanelControllerTests : IClassFixture<TestDatabase>
    {
        /// <summary>
        /// Differs from TouchPanelServerWorkTests' port 14510, so a server another test leaves
        /// running never answers here.
        /// </summary>
        private const int Port = 14560;
        private const string Dupont = "1234501017";
        private readonly TestDatabase _db;
        private DataConnectionMIVENIX _conn;

        public TouchPanelControllerTests(TestDatabase db)
        {
            _db = db;
        }

        private int passages()
        {
            return _conn.SelectInt("select count(*) from PASSAGE where INDIVIDU = 101 and REFUS = 0");
        }

        /// <summary>
        /// example site (no passage yet), server object on Port, panel config of reader 1 given to a started
        /// controller whose results are queued; the statics and the files the run writes are put back after
        /// </summary>
        private void withPanel(Action<TouchPanelCongig> configure, Action<TouchPanelClientObject, BlockingCollection<CheckAccesInfos>> test)
        {
            _conn = _db.ConnectToExampleSite();
            // Example data loads once per fixture. Passages are cleared for every test so counts
            // start at zero.
            _conn.Exec("delete from PASSAGE");

            string configXml = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
            // Kept to restore afterwards. If config.xml did not exist, nothing is restored and
            // whatever the run writes stays.
            byte[] configBytes = File.Exists(configXml) ? File.ReadAllBytes(configXml) : null;
            int port = SocketsParam.serverPort;
            TouchPanelCongig config = TouchPanelCongig.config;
            TouchPanelClientObject display = DisplayClass.tcObject;
            BadgeParams badgeParams = Badge.badgeParams;

            // The server config is built before the port is changed. The server object is built
            // after, so it listens on Port. The statics saved above are put back in finally.
            ServeurConfig.createFromXMLFile(true);
            SocketsParam.serverPort = Port;
            ServeurCheckAcces serveur = new ServeurCheckAcces();
            TouchPanelClientObject tc = null;
            try
            {
                TouchPanelCongig.config = new TouchPanelCongig();
                TouchPanelCongig.config.serverIP = "127.0.0.1";
                TouchPanelCongig.config.readerID = 1;
                TouchPanelCongig.config.comNumberRelay = 0; // no relay on this panel
                // Settings are applied before the controller is created and started.
                configure(TouchPanelCongig.config);
                tc = new TouchPanelClientObject();
                DisplayClass.tcObject = tc;
                BlockingCollection<CheckAccesInfos> results = new BlockingCollection<CheckAccesInfos>();
                // The queue lets the test wait for each result with a timeout.
                tc.EventOnCheckAccesResult += (s, e) => results.Add(e.checkAccesInfos);
                within(tc.start);
                Assert.Equal(TouchPanelClientObject.State.waitingBadge, tc.programState);
                test(tc, results);
            }
            finally
            {
                if (tc != null) tc.Dispose();
                serveur.stop();
                Thread.Sleep(300); // config.xml may be saved asynchronously after the server's config
                if (configBytes != null) File.WriteAllBytes(configXml, configBytes);
                // Deletes the list file named by the test's config, before the saved config is put
                // back.
                File.Delete(TouchPanelCongig.config.getListIndividuFileName());
                TouchPanelCongig.config = config;
                DisplayClass.tcObject = display;
                Badge.badgeParams = badgeParams;
                SocketsParam.serverPort = port;
            }
        }

        /// <summary>on error these calls show a modal message box: fail instead of waiting for it</summary>
        private static void within(ThreadStart call)
        {
            Thread t = new Thread(call);
            // Background, so a thread stuck on a dialog does not keep the test process alive after
            // the 20 s failure.
            t.IsBackground = true;
            t.Start();
            Assert.True(t.Join(20000), "blocked (message box?)");
        }

        /// <summary>badge given as the window gives it; the result, once the controller waits again</summary>
        private static CheckAccesInfos badge(TouchPanelClientObject tc, BlockingCollection<CheckAccesInfos> results, string b)
        {
            tc.DoOnNewBadge(b, false);
            CheckAccesInfos ca;
            Assert.True(results.TryTake(out ca, 10000), "no result for " + b);
            DateTime end = DateTime.Now.AddSeconds(5);
            // Waits up to 5 s for waitingBadge. On timeout the result is still returned without
            // failing.
            while (tc.programState != TouchPanelClientObject.State.waitingBadge && DateTime.Now < end)
                Thread.Sleep(20);
            return ca;
        }

        [Fact]
        public void Badge_RepeatedWithin2s_IsNotAsked_ThenAskedAgain()
        {
            withPanel(c => { }, (tc, results) =>
            {
                DateTime first = DateTime.Now;
                Assert.Equal(codeAcces.Passage_Autorise, badge(tc, results, Dupont).codeRetour);

                // the same badge within 2 s: nothing asked, nothing recorded
                tc.DoOnNewBadge(Dupont, false);
                // If the first check took 2 s or more, the repeat falls outside the window and the
                // no-result check below would prove nothing.
                Assert.True((DateTime.Now - first).TotalMilliseconds < 2000, "the first check took more than 2 s");
                CheckAccesInfos none;
                Assert.False(results.TryTake(out none, 1000));
                Assert.Equal(1, passages());
                // 2 s after the repeat, it is asked again
                Thread.Sleep(1100);
                badge(tc, results, Dupont);
            });
        }
    }
}
