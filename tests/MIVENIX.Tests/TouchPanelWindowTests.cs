/*
 * Drives the touch panel's main window and its controller in process against a loopback
 * access-check server and the example database, and checks both what the labels show and which
 * passages get written. withWindow resets the rows the tests count, saves config.xml and the
 * statics it replaces, builds a fresh reader-1 panel config, shows the window and waits for the
 * badge-waiting state before running the test body, then restores everything in its finally block.
 * pump runs the message loop until a condition holds or ten seconds pass, so every check on
 * labels, state or rows goes through it. Modal dialogs block the calling code, so whenOpen arms a
 * timer before the action that opens a dialog and answers it from inside that dialog's own message
 * loop; private controls are reached by reflection through field.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using QUAMERA;
using TouchPanel;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The panel's main window (TouchPanelClientForm) and its controller, joined as Program.Main joins them, in process,
    /// against the server object on loopback and the example site (reader 1 Self, DUPONT badge 1234501017).
    /// What the window shows is read from its labels; dialogs are answered from a timer while they are open.
    /// </summary>
    [Collection("Database")]
    public class TouchPanelWindowTests : IClassFixture<TestDatabase>
    {
        /// <summary>
        /// Written into SocketsParam.serverPort before the server object and the panel are built,
        /// so both sides meet on this port.
        /// </summary>
        private const int Port = 14507;
        /// <summary>
        /// Dupont is individual 101's badge on the example site; Inconnu is a number the tests
        /// expect the server to reject as an unknown badge.
        /// </summary>
        private const string Dupont = "1234501017", Inconnu = "1234509991";
        private readonly TestDatabase _db;
        /// <summary>
        /// Set by withWindow and read by the helpers; _tc and _form are reset to null first so the
        /// finally block disposes only what this run created.
        /// </summary>
        private DataConnectionMIVENIX _conn;
        private TouchPanelClientObject _tc;
        private TouchPanelClientForm _form;

        public TouchPanelWindowTests(TestDatabase db)
        {
            _db = db;
        }

        /// <summary>
        /// example site (no passage, wallet of 20), server object on Port, panel config of reader 1, controller and
        /// window started; the statics and config.xml are put back after
        /// </summary>
        private void withWindow(Action<TouchPanelCongig> configure, Action<ServeurCheckAcces> test)
        {
            // No passages at the start, so the passages helper counts only rows written by this
            // test.
            _conn = _db.ConnectToExampleSite();
            _conn.Exec("delete from PASSAGE");
            // Restores the wallet, because ManualAccess empties it to get a refusal and a later
            // test would otherwise be refused.
            _conn.Exec("update PORTE_MONNAIE set PAYE = 20 where INDIVIDU = 101");

            // config.xml and the statics are captured before anything below can change them; the
            // finally block writes them back.
            string configXml = QUAMERAFileNameFunctions.AddToApplicationPath("config.xml");
            byte[] configBytes = File.ReadAllBytes(configXml);
            int port = SocketsParam.serverPort;
            TouchPanelCongig config = TouchPanelCongig.config;
            TouchPanelClientObject display = DisplayClass.tcObject;
            TouchPanelClientForm mainForm = TouchPanelClientForm.mainForm;

            // The server's configuration can write config.xml again later, which is why its bytes
            // were saved first.
            ServeurConfig.createFromXMLFile(true);
            SocketsParam.serverPort = Port;
            ServeurCheckAcces serveur = new ServeurCheckAcces();
            _tc = null;
            _form = null;
            try
            {
                // A new config rather than the file's: the panel talks to the loopback server as
                // reader 1, and loading the individuals list at start is turned off.
                TouchPanelCongig.config = new TouchPanelCongig();
                TouchPanelCongig.config.readerID = 1;
                TouchPanelCongig.config.serverIP = "127.0.0.1";
                TouchPanelCongig.config.comNumberRelay = 0;
                TouchPanelCongig.config.noLoadListIndividusOnStart = true;
                // The test's own settings are applied after these defaults and before the
                // controller is built, so the controller starts with them.
                configure(TouchPanelCongig.config);
                _tc = new TouchPanelClientObject();
                DisplayClass.tcObject = _tc;
                _form = new TouchPanelClientForm(_tc);
                _form.Show();
                // Startup counts as done only once the controller reaches waitingBadge; on failure
                // the message lists the labels.
                Assert.True(pump(() => _tc.programState == TouchPanelClientObject.State.waitingBadge), shown());
                test(serveur);
            }
            finally
            {
                // The form is disposed before the controller it was built on; serveur.stop() runs
                // even when the test already stopped it.
                if (_form != null) _form.Dispose();
                if (_tc != null) _tc.Dispose();
                serveur.stop();
                Thread.Sleep(300); // config.xml may be saved asynchronously after the server's config
                File.WriteAllBytes(configXml, configBytes);
                TouchPanelCongig.config = config;
                DisplayClass.tcObject = display;
                TouchPanelClientForm.mainForm = mainForm;
                SocketsParam.serverPort = port;
            }
        }

        /// <summary>events pumped until the condition holds (or 10 s)</summary>
        private static bool pump(Func<bool> until)
        {
            // pump returns the condition's final value, so a condition that becomes true right at
            // the deadline still passes.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!until() && DateTime.Now < end)
            {
                // DoEvents lets timers, dialogs and label updates run on this thread between
                // checks.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return until();
        }

        /// <summary>the texts of the window's labels</summary>
        private string shown()
        {
            // Returns "" once the window is disposed, because the config form closes it. Only
            // labels directly on the form are read, since Controls lists only its direct children.
            return _form.IsDisposed ? "" : string.Join(" | ", _form.Controls.OfType<Label>().Select(l => l.Text));
        }

        private bool shows(string text)
        {
            return pump(() => shown().Contains(text));
        }

        private static T field<T>(object o, string name)
        {
            // GetField returns null for a name that no longer exists, so a renamed control makes
            // this throw a NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>a badge typed as a keyboard reader types it, once the panel waits for one</summary>
        private void type(string badge)
        {
            // Waits first so the keystrokes arrive only while the panel is in the state that takes
            // a badge.
            Assert.True(pump(() => _tc.programState == TouchPanelClientObject.State.waitingBadge));
            // The trailing carriage return ends the badge, as the Enter a keyboard reader sends
            // after the digits.
            foreach (char c in badge + "\r")
                _form.TouchPanelClientForm_KeyPress(_form, new KeyPressEventArgs(c));
        }

        /// <summary>act on the first open form of exactly type T, once, from a timer (dialogs are modal)</summary>
        private static void whenOpen<T>(Action<T> act) where T : Form
        {
            // A WinForms timer ticks on the UI thread, so it keeps firing inside a modal dialog's
            // own message loop.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // Only an exact, visible type matches, so whenOpen<Form> finds a plain message
                // form and ignores ConfigForm, TestForm and other subclasses.
                T f = Application.OpenForms.OfType<T>().FirstOrDefault(o => o.GetType() == typeof(T) && o.Visible);
                if (f == null) return;
                // The timer is disposed before act runs, because act may open another modal dialog
                // and block; a live timer would then tick again and act twice.
                timer.Dispose();
                act(f);
            };
            timer.Start();
        }

        /// <summary>a tab of ConfigForm's main tabs, past the confirmation by the config badge</summary>
        private static void openConfigTab(ConfigForm f, int index)
        {
            // Selecting a protected tab brings up a badge confirmation, so the answer is armed
            // before the tab is selected; it uses the first config badge.
            whenOpen<ConfirmBadgeForm>(c =>
            {
                field<TextBox>(c, "textBoxBadge").Text = TouchPanelCongig.config.getBadgeConfigList()[0];
                field<Button>(c, "buttonOK").PerformClick();
            });
            field<TabControl>(f, "tabControl1").SelectedIndex = index;
        }

        private int passages(string where)
        {
            // The caller's condition is appended after a filter on individual 101, so counts never
            // include other people.
            return _conn.SelectInt("select count(*) from PASSAGE where INDIVIDU = 101 and " + where);
        }

        [Fact]
        public void Start_WaitsForABadge_ServerConnected_NotConnectedOnceItStops()
        {
            // A 4000 ms check timeout lets the unanswered check fail and update the status well
            // within pump's 10 seconds.
            withWindow(c => c.timeout_checkAcces_ms = 4000, serveur =>
            {
                Assert.True(shows("Passez votre badge"), shown());
                Assert.True(shows("Serveur connecté"), shown());
                serveur.stop();
                type(Dupont); // the link stays open: the panel waits timeout_checkAcces_ms for the answer
                Assert.True(shows("Serveur non connecté"), shown());
            });
        }

        [Fact]
        public void TypedBadge_Known_ShowsTheAcceptanceWithTheName_Unknown_TheRefusal()
        {
            withWindow(c => { }, serveur =>
            {
                type(Dupont);
                Assert.True(shows("Passage autorisé"), shown());
                Assert.Contains("DUPONT Jean", shown());
                type(Inconnu);
                Assert.True(shows("Passage refusé"), shown());
                Assert.Contains(codeAccesStr.toString(codeAcces.Badge_Inconnu), shown());
                // Only Dupont's pass is accepted, so exactly one row has REFUS = 0; the unknown
                // badge adds no accepted row.
                Assert.Equal(1, passages("REFUS = 0"));
            });
        }

        [Fact]
        public void ConfigBadge_OpensTheConfigForm_ASavedChangeIsInConfigXml_AndTheProgramRestarts()
        {
            // The control directory is resolved up front and deleted at the end, because the
            // restart marker is written there.
            string control = TouchPanelProcessControl.getDir(false);
            withWindow(c => { }, serveur =>
            {
                bool opened = false;
                whenOpen<ConfigForm>(f =>
                {
                    opened = true;
                    openConfigTab(f, 1);
                    field<TextBox>(f, "textBox_mainMessageWait").Text = "Badge SVP";
                    field<Button>(f, "buttonSaveGeneral").PerformClick();
                });
                // Typing a config badge opens ConfigForm, which the handler above fills in; saving
                // closes the main window and asks for a restart.
                type(TouchPanelCongig.config.getBadgeConfigList()[0]);
                Assert.True(pump(() => _form.IsDisposed), "the window stays open");
                Assert.True(opened);
                Assert.True(File.Exists(Path.Combine(control, "restart.restart")));

                // Reloading from disk shows the message was saved, and readerID 1 shows the rest
                // of this test's config was saved with it.
                TouchPanelCongig.loadFromFile();
                Assert.Equal("Badge SVP", TouchPanelCongig.config.mainMessageWait);
                Assert.Equal(1, TouchPanelCongig.config.readerID);
            });
            if (Directory.Exists(control)) Directory.Delete(control, true);
        }

        [Fact]
        public void ForgottenBadge_RightPasswordPasses_WrongOneIsRefused()
        {
            withWindow(c => c.badgeOublie = true, serveur =>
            {
                // One forgotten-badge pass is allowed, and earlier uses are cleared so they cannot
                // use it up.
                _conn.Exec("update REGIME set BADGE_OUBLI_N_MAX = 1 where ID = 1");
                _conn.Exec("update INDIVIDU set BADGE_OUBLI_PASS = '4321' where ID = 101");
                _conn.Exec("delete from BADGE_OUBLI_INDIVIDU");
                // The wrong password is tried first, then the right one; each round waits for the
                // panel to be ready and arms the dialog before clicking the button.
                foreach (string pass in new[] { "0000", "4321" })
                {
                    Assert.True(pump(() => _tc.programState == TouchPanelClientObject.State.waitingBadge));
                    whenOpen<BadgeOublieForm>(f =>
                    {
                        // The dialog is given the individual ID 101, not the badge number.
                        field<TextBox>(f, "textBoxBadge").Text = "101";
                        field<TextBox>(f, "textBoxPass").Text = pass;
                        field<Button>(f, "buttonValider").PerformClick();
                    });
                    field<Button>(_form, "buttonBadgeOublie").PerformClick();
                    if (pass == "0000")
                    {
                        Assert.True(shows(codeAccesStr.toString(codeAcces.PasseNonValide)), shown());
                        Assert.Contains("Passage refusé", shown());
                    }
                }
                Assert.True(shows("Passage autorisé"), shown());
                Assert.Contains("DUPONT Jean", shown());
                // The refused attempt writes no accepted row, so exactly one accepted row flagged
                // BADGE_OUBLI proves the second attempt passed.
                Assert.Equal(1, passages("REFUS = 0 and BADGE_OUBLI = 1"));
            });
        }

        [Fact]
        public void ManualAccess_AndForcedRefusal_ReachTheServer()
        {
            withWindow(c => c.buttonForcerRefus = true, serveur =>
            {
                // A manual badge asks for an ID in GetValueForm; setting DialogResult closes the
                // modal dialog with that answer.
                whenOpen<GetValueForm>(f =>
                {
                    field<TextBox>(f, "_textBox").Text = "101";
                    f.DialogResult = DialogResult.OK;
                });
                type(TouchPanelCongig.config.getBadgeManualList()[0]);
                // The manual entry is counted from the database, because it shows up as a row with
                // TYPE_PASSAGE = 1.
                Assert.True(pump(() => passages("REFUS = 0 and TYPE_PASSAGE = 1") == 1), shown());

                // An empty wallet makes Dupont's normal check return Droits_Epuises, so the
                // following button acts on a refused passage.
                _conn.Exec("update PORTE_MONNAIE set PAYE = 0 where INDIVIDU = 101");
                // the forced-refusal list of the config form's default values: a badge holding a 0 is checked as usual
                TouchPanelCongig.config.badgeForcerRefus = "0";
                Assert.False(TouchPanelCongig.config.isBadgeForcerRefus(Dupont));
                type(Dupont);
                Assert.True(shows(codeAccesStr.toString(codeAcces.Droits_Epuises)), shown());
                Assert.True(pump(() => _tc.programState == TouchPanelClientObject.State.waitingBadge));
                field<Button>(_form, "buttonForcerRefus").PerformClick();
                // After the refusal, the button produces an accepted row with FORCED = 1 and a
                // non-null PASSAGE.
                Assert.True(pump(() => passages("REFUS = 0 and FORCED = 1 and PASSAGE is not null") == 1), shown());
                Assert.True(shows("Passage autorisé"), shown());
            });
        }

        [Fact]
        public void TestForm_OpensFromTheConfigForm_AndAsksTheConfiguredServer()
        {
            withWindow(c => { }, serveur =>
            {
                string answer = null;
                whenOpen<ConfigForm>(f =>
                {
                    // Tab 3 holds buttonTest; the TestForm handler is armed inside this handler,
                    // before the click that opens TestForm.
                    openConfigTab(f, 3);
                    whenOpen<TestForm>(t =>
                    {
                        // The answer box is armed before buttonPassage is clicked; its first label
                        // holds the server's reply for Dupont.
                        whenOpen<Form>(m =>
                        {
                            answer = m.Controls.OfType<Label>().First().Text;
                            m.Close();
                        });
                        field<TextBox>(t, "textBox1").Text = Dupont;
                        field<Button>(t, "buttonPassage").PerformClick();
                        t.Close();
                    });
                    field<Button>(f, "buttonTest").PerformClick();
                    f.Close();
                });
                type(TouchPanelCongig.config.getBadgeConfigList()[0]);
                // Succeeds only once the reply was read and every dialog has closed, leaving the
                // main window as the sole open form.
                Assert.True(pump(() => answer != null && Application.OpenForms.Count == 1), "" + answer);
                Assert.Contains("DUPONT", answer);
                Assert.True(shows("Passez votre badge"), shown());
            });
        }
    }
}
