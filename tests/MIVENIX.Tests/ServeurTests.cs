/*
 * Tests the access-check server in two ways: as the ServeurSocket.exe program run by mono in
 * separate processes, and as objects built inside the test process. The program test watches the
 * TCP port on SocketsParam.serverPort and the MIVENIXServeur.log file. The in-process tests build
 * ServeurSocketForm or ServeurCheckAcces and talk to them through ClientSocket on loopback. Every
 * server started here is stopped or killed in a finally block, so the shared port is free again
 * for the next test of the Database collection, whose tests run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using QUAMERA;
using TouchPanel;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The server program (ServeurSocket.exe) and its server object on loopback, against a fresh database.
    /// </summary>
    [Collection("Database")]
    public class ServeurTests : IClassFixture<TestDatabase>
    {
        private readonly TestDatabase _db;

        public ServeurTests(TestDatabase db)
        {
            _db = db;
        }

        /// <summary>
        /// A connection attempt succeeds only if something is listening on the port, and the client
        /// is disposed at once. A SocketException is read as "closed", so the method can be polled
        /// while a server starts or stops.
        /// </summary>
        private static bool portOpen(int port)
        {
            try
            {
                using (TcpClient c = new TcpClient())
                {
                    c.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// The arguments follow the exe name on mono's command line, and the working directory is
        /// the test output folder. UseShellExecute must be false for EnvironmentVariables to be
        /// applied to the child process.
        /// </summary>
        private static Process startServeur(string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "ServeurSocket.exe " + args);
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["MONO_WINFORMS_XIM_STYLE"] = "disabled";
            return Process.Start(psi);
        }

        /// <summary>
        /// The file is opened with FileShare.ReadWrite so that it can be read while a running
        /// server still holds it open for writing. Before the first server has written anything,
        /// the method returns an empty string.
        /// </summary>
        private static string log()
        {
            string f = QUAMERAFileNameFunctions.AddToApplicationPath("MIVENIXServeur.log");
            if (!File.Exists(f)) return "";
            using (FileStream fs = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(fs).ReadToEnd();
        }

        [Fact]
        public void Program_StartsTheServer_ASecondStartSaysSo_StartWithWindowsWritesTheRunKey()
        {
            Process first = startServeur("");
            Process second = null, withWindows = null;
            try
            {
                // Up to 20 s for the first instance to start listening; the log must then hold its
                // start line.
                Assert.True(TestDatabase.waitFor(() => portOpen(SocketsParam.serverPort), 20000));
                Assert.Contains("Démarrage de MIVENIXServeur", log());

                // The second instance must notice the first one through its log line. It may keep
                // running, or it may exit with code 0, but it must not exit with an error code.
                second = startServeur("");
                Assert.True(TestDatabase.waitFor(() => log().Contains("est déjà lancée"), 20000));
                Assert.False(second.HasExited && second.ExitCode != 0);
            }
            finally
            {
                // The second instance is killed before the first. Waiting for the first to exit
                // releases the port before the start_with_windows run checks that the port stays
                // closed.
                foreach (Process p in new[] { second, first })
                    if (p != null && !p.HasExited) p.Kill();
                first.WaitForExit();
            }

            // With the start_with_windows argument, the program must write its Run registry value.
            // Even one second after that, nothing may be listening, so this mode must not start
            // the server.
            withWindows = startServeur("start_with_windows");
            try
            {
                Assert.True(TestDatabase.waitFor(() =>
                {
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
                        return k != null && k.GetValue("ServeurSocket") != null;
                }, 20000));
                Thread.Sleep(1000);
                Assert.False(portOpen(SocketsParam.serverPort));
            }
            finally
            {
                if (!withWindows.HasExited) withWindows.Kill();
            }
        }

        [Fact]
        public void Window_ShowsTheLog_ClosingItStopsTheServer()
        {
            // The form is built with no arguments, and showing it starts the server, as the next
            // assertion checks.
            ServeurSocketForm form = new ServeurSocketForm(new string[0]);
            try
            {
                form.Show();
                Assert.True(portOpen(SocketsParam.serverPort));
                // DoEvents lets the form handle the pending work, so that the line written to
                // QUAMERAConsole reaches the text of its first control.
                QUAMERAConsole.WriteLine("ligne de test du journal");
                System.Windows.Forms.Application.DoEvents();
                Assert.Contains("ligne de test du journal", form.Controls[0].Text);
            }
            finally
            {
                form.Close();
            }
            // Closing the window must stop the server: the port is polled for up to 5 s until it
            // refuses connections.
            Assert.True(TestDatabase.waitFor(() => !portOpen(SocketsParam.serverPort), 5000));
        }

        [Fact]
        public void Serveur_AnswersTheAccessCheck_AndWritesThePassage()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // The example site is loaded into the fixture's fresh database before the server
            // object reads any data.
            foreach (string sql in TestDatabase.ReadScript("exemple.sql"))
                conn.Exec(sql);
            // As in every server-object test here, ServeurConfig.createFromXMLFile(true) runs
            // before the ServeurCheckAcces object is built.
            ServeurConfig.createFromXMLFile(true);
            ServeurCheckAcces serveur = new ServeurCheckAcces();
            try
            {
                using (ClientSocket client = new ClientSocket("127.0.0.1"))
                {
                    // Both checks are for reader 1: the first badge belongs to DUPONT, and the
                    // second matches no individual.
                    CheckAccesInfos accepted = client.checkAcces(new SendCheckAccesInfo("1234501017", 1));
                    CheckAccesInfos refused = client.checkAcces(new SendCheckAccesInfo("1234509991", 1));

                    Assert.Equal(codeAcces.Passage_Autorise, accepted.codeRetour);
                    Assert.Contains("DUPONT", accepted.individu.NomPrenom);
                    Assert.Equal(codeAcces.Badge_Inconnu, refused.codeRetour);
                }
                // Only the accepted check writes a non-refused passage for individual 101, so the
                // count is exactly 1. The refused badge has no individual, so it cannot add to
                // this count.
                Assert.Equal(1, conn.SelectInt("select count(*) from PASSAGE where INDIVIDU = 101 and REFUS = 0"));
            }
            finally
            {
                serveur.stop();
            }
        }

        [Fact]
        public void Serveur_LogsAPanelMessage_AndAcksTheConnectionTest()
        {
            ServeurConfig.createFromXMLFile(true);
            ServeurCheckAcces serveur = new ServeurCheckAcces();
            string logged = "";
            // Console lines are gathered while the test runs. The handler is removed in the
            // finally block, so later tests never see it.
            EventMessage onLine = line => logged += line + "\n";
            QUAMERAConsole.onNewLine += onLine;
            try
            {
                using (ClientSocket client = new ClientSocket("127.0.0.1"))
                {
                    // testConnexion must be acknowledged before the message is sent. The message
                    // then has up to 5 s to show up in the console lines that the server writes.
                    Assert.True(client.testConnexion());
                    client.sendMessageToServeur("message du terminal");
                    Assert.True(TestDatabase.waitFor(() => logged.Contains("message du terminal"), 5000));
                }
            }
            finally
            {
                QUAMERAConsole.onNewLine -= onLine;
                serveur.stop();
            }
        }
    }
}
