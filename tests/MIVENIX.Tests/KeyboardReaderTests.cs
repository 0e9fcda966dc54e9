using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TouchPanel;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The keyboard badge reader of the program TouchPanel.exe (started from a copy of its build folder, its own
    /// config.xml), against the server object on loopback and the example site: badges are typed through the
    /// X server with xdotool, as a keyboard reader types them, after a flash message, a dialog or a clicked button.
    /// The window is given the keyboard once, by a click, as a user does; windows are found by their text.
    /// </summary>
    [Collection("Database")]
    public class KeyboardReaderTests : IClassFixture<TestDatabase>
    {
        /// <summary>
        /// Not the port of KioskModesTests, so the two classes never share a server port.
        /// </summary>
        private const int Port = 14509;
        private const string Dupont = "1234501017", Inconnu = "1234509991";
        private readonly TestDatabase _db;

        public KeyboardReaderTests(TestDatabase db)
        {
            _db = db;
        }

        private static string xdotool(string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("xdotool", args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall xdotool
                // while the test waits for it to exit.
                string output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>the shown windows whose text matches the pattern, one id a line</summary>
        private static string shown(string pattern)
        {
            // xdotool takes the pattern as a regular expression, hence the ^ and $ anchors in the
            // callers; the pattern is put between double quotes as it stands.
            return xdotool("search --onlyvisible --name \"" + pattern + "\"");
        }

        /// <summary>the first shown window whose text matches the pattern, within 20 s; null if none</summary>
        private static string window(string pattern)
        {
            string found = "";
            // The last poll's output is kept in found; it stays empty if nothing matched within 20
            // s.
            TestDatabase.waitFor(() => (found = shown(pattern)) != "", 20000);
            // Several matching windows give several lines; only the first id is used.
            return found == "" ? null : found.Split('\n')[0];
        }

        private static bool gone(string pattern)
        {
            return TestDatabase.waitFor(() => shown(pattern) == "", 20000);
        }

        private static void click(string pattern)
        {
            string w = window(pattern);
            Assert.True(w != null, pattern);
            xdotool("mousemove --window " + w + " 10 10 click 1");
        }

        /// <summary>
        /// the badge typed once the panel waits for one, with the pointer over its window (without a window manager,
        /// the keys go there)
        /// </summary>
        private static void type(string badge)
        {
            // Keys typed before the prompt shows would be lost, so the prompt is waited for first.
            Assert.NotNull(window("^Passez votre badge$"));
            xdotool("mousemove --window " + window("^TouchPanel$") + " 300 200");
            xdotool("type " + badge);
            // Return ends the badge, as the keyboard reader sends it.
            xdotool("key Return");
        }

        /// <summary>
        /// example site, server object on Port, TouchPanel.exe started with the config settings given (XML elements),
        /// its window clicked once; the program is stopped after
        /// </summary>
        private void withPanel(string settings, Action test)
        {
            _db.ConnectToExampleSite();
            // The build folder mirrors the test output path, e.g.
            // ".../tests/MIVENIX.Tests/bin/Debug/" gives ".../005_TouchPanel/bin/Debug/".
            string build = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "MIVENIX.Tests"), "005_TouchPanel");
            string folder = Path.Combine(_db.Folder, "panel");
            Directory.CreateDirectory(folder);
            foreach (string f in Directory.GetFiles(build))
                File.Copy(f, Path.Combine(folder, Path.GetFileName(f)), true);
            // Each setting must be a complete XML element, since it goes inside the root element.
            File.WriteAllText(Path.Combine(folder, "config.xml"), "<TouchPanelCongig><serverIP>127.0.0.1</serverIP><serverPort>" + Port
                + "</serverPort><readerID>1</readerID><displayMsgAccesDelay_ms>1000</displayMsgAccesDelay_ms>" + settings + "</TouchPanelCongig>");

            System.Windows.Forms.Application.DoEvents(); // the windows of this process's tests, closed before, leave the screen
            // A panel window left from an earlier test would be found by window() in place of the
            // new one.
            Assert.True(gone("^TouchPanel$"), "a panel window is still shown");
            int port = SocketsParam.serverPort;
            ServeurConfig.createFromXMLFile(true);
            // Set after the server config is read, so the test port is the one used; the old value
            // is put back in finally.
            SocketsParam.serverPort = Port;
            ServeurCheckAcces serveur = new ServeurCheckAcces();
            ProcessStartInfo psi = new ProcessStartInfo("mono", "TouchPanel.exe");
            psi.WorkingDirectory = folder;
            psi.UseShellExecute = false;
            // Turns off the X input method in Mono's WinForms, so keys typed by xdotool reach the
            // window as plain key presses.
            psi.EnvironmentVariables["MONO_WINFORMS_XIM_STYLE"] = "disabled";
            Process panel = Process.Start(psi);
            try
            {
                // The one click that gives the panel the keyboard; every later badge depends on
                // it.
                click("^Passez votre badge$");
                test();
            }
            finally
            {
                panel.Kill();
                // Waiting for exit lets the next test copy over the program files.
                panel.WaitForExit();
                serveur.stop();
                SocketsParam.serverPort = port;
            }
        }

        [Fact]
        public void KeyboardBadge_IsReadAfterAFlashMessage_AndAfterAClickedButton()
        {
            // no relay on COM5: an accepted passage shows the flash "Impossible d''ouvrir le relais ..."
            withPanel("<comNumberRelay>5</comNumberRelay><badgeOublie>true</badgeOublie>", () =>
            {
                type(Dupont);
                Assert.NotNull(window("ouvrir le relais"));
                // The flash must be gone before the next badge, or the badge would be typed while
                // it is shown.
                Assert.True(gone("ouvrir le relais"));
                type(Inconnu);
                Assert.NotNull(window("Badge inconnu"));

                Assert.True(gone("Badge inconnu"));
                // A prefix only, so it matches whatever text follows.
                click("^Badge oubli");
                click("^Annuler$");
                // Once the dialog has closed, the badge must still reach the panel without another
                // click.
                Assert.True(gone("^Annuler$"));
                type(Inconnu);
                Assert.NotNull(window("Badge inconnu"));
            });
        }

        [Fact]
        public void KeyboardBadge_IsReadAfterTheChequeAmountDialog_OfThePrePaymentKiosk()
        {
            withPanel("<isBornePreEncaissement>true</isBornePreEncaissement>", () =>
            {
                type(Dupont);
                // The cheque dialog opens only after the badge is accepted.
                click("^Encaisser un ch");
                click("^Annuler$");
                Assert.True(gone("^Annuler$"));
                type(Inconnu);
                Assert.NotNull(window("Badge inconnu"));
            });
        }
    }
}
