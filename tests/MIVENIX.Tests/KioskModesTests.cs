/*
 * Runs each kiosk mode of the panel inside the test process against the server object on loopback
 * and the example site. withKiosk seeds rows, writes config.xml and photocopie.ini, picks the
 * controller the way Program.Main does, and starts TouchPanelClientForm on its own STA thread;
 * once the window is shown it hands the controller and form to the test. Badges go through the
 * form's key handler, and buttons are clicked, both on the UI thread, so a modal dialog never
 * blocks the test thread. The helpers poll the open forms, the PASSAGE table and the events
 * gathered in BlockingCollections. Afterwards every file, static setting and singleton that was
 * touched is put back, so the next test in the "Database" collection starts clean.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using QUAMERA;
using TouchPanel;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The panel's kiosk modes and its tickets and sounds, each started as the panel program starts:
    /// config.xml (and photocopie.ini) read by TouchPanelCongig.loadFromFile, the controller Program.Main picks for it,
    /// the window TouchPanelClientForm on its own UI thread (Xvfb), against the server object on loopback and the
    /// example site. Badges are typed as the keyboard reader types them; dialogs are answered with their buttons.
    /// </summary>
    [Collection("Database")]
    public class KioskModesTests : IClassFixture<TestDatabase>
    {
        /// <summary>
        /// Loopback port for the server object, written into config.xml as serverPort.
        /// </summary>
        private const int Port = 14511;
        private const string Dupont = "1234501017", Inconnu = "1234509991";
        private readonly TestDatabase _db;
        /// <summary>
        /// Connection to the example site, set by withKiosk and read by passages() and the SQL
        /// assertions inside each test.
        /// </summary>
        private DataConnectionMIVENIX _conn;

        public KioskModesTests(TestDatabase db)
        {
            _db = db;
        }

        /// <summary>
        /// example site plus the rows given, server object on Port, config.xml (and photocopie.ini) written and read as
        /// the program reads them, controller and window started; everything written or changed is put back after
        /// </summary>
        private void withKiosk(string configXml, string photocopieIni, string[] sql, Action<TouchPanelClientObject, TouchPanelClientForm> test)
        {
            // The seed rows run before PASSAGE is emptied, so passages() sees only rows made by
            // the test itself.
            _conn = _db.ConnectToExampleSite();
            foreach (string s in sql)
                _conn.Exec(s);
            _conn.Exec("delete from PASSAGE");

            string[] files = { "config.xml", "photocopie.ini", "accesOK.wav", "accesRefus.wav", "voixDeposeCheque.wav" };
            // Keeps each file's bytes, or null where the file did not exist. The finally block
            // writes saved bytes back and deletes files that were absent before.
            byte[][] saved = files.Select(f => File.Exists(app(f)) ? File.ReadAllBytes(app(f)) : null).ToArray();
            int port = SocketsParam.serverPort;
            // Static state that the kiosk changes: the paper-out delegate, the loaded config and
            // DisplayClass's controller. All three are restored in the finally block.
            QUAMERAPaperStatut.PaperKOAction paperKO = QUAMERAPaperStatut.blockIfPaperKOCommon;
            TouchPanelCongig config = TouchPanelCongig.config;
            TouchPanelClientObject display = DisplayClass.tcObject;

            // The static port is switched to Port before the server object is created, matching
            // the serverPort written to config.xml. The previous value is restored in the finally
            // block.
            ServeurConfig.createFromXMLFile(true);
            SocketsParam.serverPort = Port;
            ServeurCheckAcces serveur = new ServeurCheckAcces();
            TouchPanelClientObject tc = null;
            TouchPanelClientForm form = null;
            Thread ui = null;
            try
            {
                File.WriteAllText(app("config.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<TouchPanelCongig>\n  <serverIP>127.0.0.1</serverIP>\n  <serverPort>"
                    + Port + "</serverPort>\n  <noLoadListIndividusOnStart>true</noLoadListIndividusOnStart>\n" + configXml + "</TouchPanelCongig>\n");
                if (photocopieIni != null)
                    File.WriteAllText(app("photocopie.ini"), "[general]\n" + photocopieIni);
                // as Program.Main
                TouchPanelCongig.loadFromFile();
                // Photocopie is tested first, so with service C_Photocopie the pre-payment flag is
                // ignored. Any other configuration without that flag gets the plain controller.
                if (TouchPanelCongig.config.service == Service.C_Photocopie)
                    tc = new TouchPanelClientObjectPhotocop();
                else if (TouchPanelCongig.config.isBornePreEncaissement)
                {
                    tc = new TouchPanelClientBornePreEncaissement();
                    // This static flag outlives the test and is set back to false in the finally
                    // block.
                    DisplayClass.Borne_PreEncaissement = true;
                }
                else
                    tc = new TouchPanelClientObject();
                // Registers the controller globally, as Program.Main does, before the form is
                // created.
                DisplayClass.tcObject = tc;

                ManualResetEvent shown = new ManualResetEvent(false);
                TouchPanelClientObject controller = tc;
                // The form is created on the same thread that runs its message loop, so every
                // control belongs to that thread. Other threads reach it only through Invoke or
                // BeginInvoke.
                ui = new Thread(() =>
                {
                    form = new TouchPanelClientForm(controller);
                    form.Shown += (s, e) => shown.Set(); // after the window's own Shown: controller started
                    Application.Run(form);
                });
                // WinForms needs a single-threaded apartment on the thread that runs
                // Application.Run.
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                // Waits at most 20 s. If the window never appears, the test fails here and the
                // finally block still cleans up.
                Assert.True(shown.WaitOne(20000), "window not shown");
                // Confirms the controller has reached the badge-waiting state before any badge is
                // typed.
                Assert.Equal(TouchPanelClientObject.State.waitingBadge, tc.programState);
                test(tc, form);
            }
            finally
            {
                if (form != null)
                {
                    // OpenForms is copied with ToArray because closing forms changes it. Reversed
                    // order closes dialogs, which were opened later, before their owner. Each
                    // Close runs on its form's own thread through Invoke, and any exception, for
                    // example from a form already gone, is ignored so the rest of the cleanup
                    // still runs.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToArray()) // dialogs first, each on its thread
                    {
                        try
                        {
                            f.Invoke(new MethodInvoker(f.Close));
                        }
                        catch
                        {
                        }
                    }
                    // Application.Run returns once the main form is closed. The 10 s limit keeps a
                    // stuck UI thread from hanging the fixture.
                    ui.Join(10000);
                }
                if (tc != null) tc.Dispose();
                serveur.stop();
                Thread.Sleep(300); // config.xml may be saved asynchronously after the server's config
                // Example: config.xml existed before, so its old bytes are written back;
                // accesOK.wav did not, so the copy the Tickets test made is deleted.
                for (int i = 0; i < files.Length; i++)
                {
                    if (saved[i] != null) File.WriteAllBytes(app(files[i]), saved[i]);
                    else File.Delete(app(files[i]));
                }
                TouchPanelCongig.config = config;
                DisplayClass.tcObject = display;
                DisplayClass.Borne_PreEncaissement = false;
                // Clears the static main-form reference so the next test does not see a disposed
                // form.
                TouchPanelClientForm.mainForm = null;
                SocketsParam.serverPort = port;
                QUAMERAPaperStatut.blockIfPaperKOCommon = paperKO;
                // Sets the private static _instance field of PrinterTouchPanel to null by
                // reflection, so nothing held there from this test's printer settings carries into
                // a later test.
                typeof(PrinterTouchPanel).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            }
        }

        private static string app(string file)
        {
            // Paths are resolved against the application folder, which is where config.xml is read
            // by loadFromFile.
            return QUAMERAFileNameFunctions.AddToApplicationPath(file);
        }

        /// <summary>the badge typed by the keyboard reader, Enter at the end</summary>
        private static void type(TouchPanelClientForm form, string badge)
        {
            // BeginInvoke returns at once, so if the key handler opens a modal dialog, the test
            // thread is not blocked.
            form.BeginInvoke(new MethodInvoker(() =>
            {
                // The trailing "\r" acts as the reader's Enter and ends the badge, the same as the
                // Return key sent in the xdotool test.
                foreach (char c in badge + "\r")
                    form.TouchPanelClientForm_KeyPress(form, new KeyPressEventArgs(c));
            }));
        }

        /// <summary>a visible control of an open window (the main one or a dialog) whose text is this one</summary>
        private static T waitControl<T>(string text) where T : Control
        {
            T found = null;
            // Searches every open form recursively and returns the first visible control of type T
            // whose text matches exactly, polling for up to 15 s. OpenForms is copied first
            // because the UI threads change it meanwhile. Control properties are read here without
            // Invoke.
            Assert.True(TestDatabase.waitFor(() => (found = Application.OpenForms.Cast<Form>().ToArray()
                .SelectMany(f => all(f)).OfType<T>().FirstOrDefault(c => c.Text == text && c.Visible)) != null, 15000), "no '" + text + "' shown");
            return found;
        }

        private static System.Collections.Generic.IEnumerable<Control> all(Control parent)
        {
            // Copies the child list before yielding, so the walk tolerates controls being added or
            // removed while it runs. Order is depth-first, parent before its children.
            foreach (Control c in parent.Controls.Cast<Control>().ToArray())
            {
                yield return c;
                foreach (Control child in all(c))
                    yield return child;
            }
        }

        /// <summary>click as the user does (a dialog it opens runs on the window's thread)</summary>
        private static void click(Control button)
        {
            // PerformClick runs on the button's own thread and the call returns at once, even when
            // the click opens a modal dialog.
            button.BeginInvoke(new MethodInvoker(((Button)button).PerformClick));
        }

        /// <summary>the texts the window shows, once one of them contains this</summary>
        private static string waitShown(Form form, string part)
        {
            string texts = "";
            // Reads the visible Labels on the form's thread and joins them with " | ". If nothing
            // matches within 15 s, waitFor gives up and Assert.Contains fails, showing the last
            // texts read.
            TestDatabase.waitFor(() => (texts = (string)form.Invoke(new Func<string>(() =>
                string.Join(" | ", all(form).Where(c => c.Visible && c is Label).Select(c => c.Text))))).Contains(part), 15000);
            Assert.Contains(part, texts);
            return texts;
        }

        /// <summary>PASSAGE rows: INDIVIDU/LECTEUR/NOMBRE/REFUS</summary>
        private string passages()
        {
            // One INDIVIDU/LECTEUR/NOMBRE/REFUS token per row, in ID order. A null column prints
            // empty, as in "101/1//0".
            return string.Join(" ", _conn.Select("select INDIVIDU, LECTEUR, NOMBRE, REFUS from PASSAGE order by ID").Rows.Cast<System.Data.DataRow>()
                .Select(r => r[0] + "/" + r[1] + "/" + r[2] + "/" + r[3]));
        }

        private static T take<T>(BlockingCollection<T> results)
        {
            T r;
            // Waits up to 15 s for the next event. On timeout the assertion names the missing
            // type.
            Assert.True(results.TryTake(out r, 15000), "no " + typeof(T).Name);
            return r;
        }

        [Fact]
        public void Photocopie_BadgeChoosesColour_CopiesCounted_SessionEndsOnSameBadgeOrTimeout_SavedWithCount()
        {
            string[] sql =
            {
                "update or insert into SERVICE (ID, DESIGNATION, ACTIF) values (7, 'Photocopie', 1) matching (ID)",
                "update or insert into LECTEUR (ID, DESIGNATION, SERVICE) values (7, 'Photocopieur N&B', 7) matching (ID)",
                "update or insert into LECTEUR (ID, DESIGNATION, SERVICE) values (8, 'Photocopieur couleur', 7) matching (ID)",
                "update or insert into PRESTATION (ID, DESIGNATION, SERVICE) values (70, 'Photocopie', 7) matching (ID)",
                "update or insert into TARIF (ID, PRESTATION, REGIME, ANNEE, TARIF1, TARIF2, TARIF3, TARIF4, FORFAIT_TICKET, PREPAIEMENT, NB_GRATUIT)"
                    + " values (7001, 70, 1, extract(year from current_date), 0.10, 0.10, 0.10, 0.10, 0, 1, 50) matching (ID)",
                "update or insert into ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, TYPE_ACCES, LUNDI, MARDI, MERCREDI, JEUDI, VENDREDI, SAMEDI, DIMANCHE)"
                    + " values (700, 70, 1, 70, 2, 1, 1, 1, 1, 1, 1, 1) matching (ID)",
                "update or insert into ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, TYPE_ACCES, LUNDI, MARDI, MERCREDI, JEUDI, VENDREDI, SAMEDI, DIMANCHE)"
                    + " values (710, 70, 3, 1, 2, 1, 1, 1, 1, 1, 1, 1) matching (ID)",
            };
            withKiosk("  <readerID>7</readerID>\n  <service>C_Photocopie</service>\n",
                "readerIDNoirBlanc=7\nreaderIDCouleur=8\ncloseDelay_sec=3\nmaxPhotoBySession=10\n", sql, (tc, form) =>
            {
                TouchPanelClientObjectPhotocop photocop = Assert.IsType<TouchPanelClientObjectPhotocop>(tc);
                BlockingCollection<CheckAccesInfos> results = new BlockingCollection<CheckAccesInfos>();
                BlockingCollection<PhotocopieEventArgs> copies = new BlockingCollection<PhotocopieEventArgs>();
                tc.EventOnCheckAccesResult += (s, e) => results.Add(e.checkAccesInfos);
                // Stores a new object built from the fields, so the values kept are those present
                // when the event was raised.
                photocop.eventPhotocopie += (s, e) => copies.Add(new PhotocopieEventArgs(e.eventType, e.max, e.count, e.badge));

                // the badge read asks black and white or colour
                type(form, Dupont);
                // photocopie.ini maps colour to reader 8 and black and white to reader 7, so this
                // choice should yield readerId 8. NPhotosMax 10 comes from maxPhotoBySession.
                click(waitControl<Button>("Photocopies couleurs"));
                CheckAccesInfos ca = take(results);
                Assert.Equal(codeAcces.Passage_Autorise, ca.codeRetour);
                Assert.Equal(8, ca.readerId);
                Assert.Equal(10, ca.NPhotosMax);
                waitShown(form, "Photocopie en cours");
                Thread.Sleep(2100); // the same badge within 2 s is not read again

                // three copies counted by the device, then the same badge ends the session: saved with its count
                for (int i = 1; i <= 3; i++)
                {
                    // Simulates one copy counted by the device. Each call should raise a
                    // countChange event carrying the running total, 1 to 3.
                    photocop.test_AddPhoto();
                    PhotocopieEventArgs e = take(copies);
                    Assert.Equal(PhotocopieEventArgs.EventType.countChange, e.eventType);
                    Assert.Equal(i, e.count);
                }
                type(form, Dupont);
                PhotocopieEventArgs ended = take(copies);
                Assert.Equal(PhotocopieEventArgs.EventType.ended, ended.eventType);
                Assert.Equal(3, ended.count);
                // "101/8/3/0" means individual 101, colour reader 8, 3 copies and not refused.
                Assert.True(TestDatabase.waitFor(() => passages().Contains("101/8/3/0"), 10000), passages());
                Thread.Sleep(2100);

                // the same badge again starts a new session; black and white, one copy, ended by the timeout
                type(form, Dupont);
                // With no further copy, closeDelay_sec=3 ends this session. That is why the second
                // take below gets an ended event without another badge.
                click(waitControl<Button>("Photocopies noir et blanc"));
                Assert.Equal(7, take(results).readerId);
                photocop.test_AddPhoto();
                Assert.Equal(1, take(copies).count);
                ended = take(copies);
                Assert.Equal(PhotocopieEventArgs.EventType.ended, ended.eventType);
                Assert.Equal(1, ended.count);
                // Exactly two rows in ID order: the colour session first, then this
                // black-and-white session with one copy.
                Assert.True(TestDatabase.waitFor(() => passages() == "101/8/3/0 101/7/1/0", 10000), passages());
            });
        }

        [Fact]
        public void PreEncaissement_BadgeShowsBalances_ChequeAmountConfirmed_SavedAndRelayOpened()
        {
            using (SerialStandIn com = new SerialStandIn(61))
            {
                withKiosk("  <readerID>1</readerID>\n  <isBornePreEncaissement>true</isBornePreEncaissement>\n  <comNumberRelay>61</comNumberRelay>\n", null, new string[0], (tc, form) =>
                {
                    Assert.IsType<TouchPanelClientBornePreEncaissement>(tc);
                    type(form, Dupont);
                    Assert.Contains("DUPONT Jean", waitShown(form, "Solde restauration"));
                    click(waitControl<Button>("Encaisser un chèque"));
                    // The keypad buttons 1 then 5 enter 15, the MONTANT expected in
                    // PRE_ENCAISSEMENT. Oui confirms the amount after Valider.
                    click(waitControl<Button>("1"));
                    click(waitControl<Button>("5"));
                    click(waitControl<Button>("Valider"));
                    click(waitControl<Button>("Oui"));
                    Assert.True(TestDatabase.waitFor(() => _conn.SelectInt("select count(*) from PRE_ENCAISSEMENT where INDIVIDU = 101 and MONTANT = 15 and SERVICE = 1") == 1, 15000), "no PRE_ENCAISSEMENT");
                    Assert.True(TestDatabase.waitFor(() => SerialStandIn.signals().Contains("COM61 RTS=1"), 10000), SerialStandIn.signals());
                    // A pre-payment records only the cheque, with no PASSAGE row.
                    Assert.Equal("", passages());
                });
            }
        }

        [Fact]
        public void Consultation_BadgeShowsTheBalances_NoPassage()
        {
            withKiosk("  <readerID>1</readerID>\n  <borneConsultation>true</borneConsultation>\n", null, new string[0], (tc, form) =>
            {
                BlockingCollection<IndivInfoSolde> soldes = new BlockingCollection<IndivInfoSolde>();
                tc.eventSoldesIndiv += (s, e) => soldes.Add(e.soldesIndiv);
                type(form, Dupont);
                IndivInfoSolde solde = take(soldes);
                Assert.Equal(codeAcces.Passage_Autorise, solde.codeRetour);
                // The restaurant balance is compared to 20 at 2 decimal places. A consultation
                // then writes no PASSAGE, as the last assertion checks.
                Assert.Equal(20.0, (double)solde.soldeResto, 2);
                string shown = waitShown(form, "Solde restauration");
                Assert.Contains("DUPONT Jean", shown);
                Assert.Contains("20", shown);
                Assert.Equal("", passages());
            });
        }

        [Fact]
        public void Reservation_ResaFormShowsDays_ReserveAndCancelSaved_NextResaDeleted()
        {
            string[] sql =
            {
                "update or insert into SERVICE (ID, DESIGNATION, ACTIF) values (4, 'Réservation', 1) matching (ID)",
                "update or insert into LECTEUR (ID, DESIGNATION, SERVICE, REPAS) values (4, 'Borne réservation', 4, 2) matching (ID)",
                "delete from HEURE_ACCES where ACCES = 100",
                "insert into HEURE_ACCES (ACCES, HEURE_DEBUT, HEURE_FIN) values (100, '12-30-1899 00:00:00', '12-30-1899 23:59:59')",
                "delete from RESA_JOURS",
            };
            // each day of the week (1..7: 1899-12-30 plus that many days) can be reserved until that day, 23:59
            sql = sql.Concat(Enumerable.Range(1, 7).Select(j => "insert into RESA_JOURS (DEBUT, FIN, JOUR_RESERVER) values (dateadd(" + j
                + " day to timestamp '1899-12-30 23:59:59'), dateadd(" + j + " day to timestamp '1899-12-30 23:59:00'), " + j + ")")).ToArray();
            // readerID 4 is the reservation reader seeded above with SERVICE 4.
            withKiosk("  <readerID>4</readerID>\n  <service>C_Reservation</service>\n  <resaForNextRepas>false</resaForNextRepas>\n", null, sql, (tc, form) =>
            {
                type(form, Dupont);
                Control valider = waitControl<Button>("Valider");
                ResaForm resaForm = Assert.IsType<ResaForm>(valider.FindForm());
                Func<CheckBox[]> jours = () => (CheckBox[])resaForm.Invoke(new Func<CheckBox[]>(() => all(resaForm).OfType<CheckBox>().ToArray()));
                Assert.Contains("DUPONT Jean", (string)resaForm.Invoke(new Func<string>(() => string.Join(" ", all(resaForm).Select(c => c.Text)))));
                // Each day checkbox holds its date in Tag. The first day at least two days ahead
                // is chosen, and the same date selects that box again after the form reloads.
                CheckBox jour = jours().First(c => (DateTime)c.Tag >= DateTime.Today.AddDays(2));
                DateTime date = (DateTime)jour.Tag;
                string sqlResa = "select count(*) from PASSAGE where INDIVIDU = 101 and DATE_REPAS_RESA = '" + date.ToString("yyyy-MM-dd") + "'";

                // reserve, then cancel, the same day
                resaForm.Invoke(new MethodInvoker(() => jour.Checked = true));
                click(valider);
                Assert.True(TestDatabase.waitFor(() => _conn.SelectInt(sqlResa) == 1, 15000), "reservation not saved: " + passages());
                // Waits until the saved day shows as checked again before unchecking it, so the
                // cancel acts on the state after the save.
                Assert.True(TestDatabase.waitFor(() => (bool)resaForm.Invoke(new Func<bool>(() => jours().First(c => (DateTime)c.Tag == date).Checked)), 5000));
                resaForm.Invoke(new MethodInvoker(() => jours().First(c => (DateTime)c.Tag == date).Checked = false));
                click(valider);
                Assert.True(TestDatabase.waitFor(() => _conn.SelectInt(sqlResa) == 0, 15000), "reservation not cancelled");

                // reserved again, the form closed, the next reservation deleted
                resaForm.Invoke(new MethodInvoker(() => jours().First(c => (DateTime)c.Tag == date).Checked = true));
                click(valider);
                Assert.True(TestDatabase.waitFor(() => _conn.SelectInt(sqlResa) == 1, 15000));
                click(waitControl<Button>("Fermer"));
                Assert.True(TestDatabase.waitFor(() => resaForm.IsDisposed, 10000));
                // Called directly on the controller after the form is closed. It should report OK
                // for the saved date and leave no reservation row for that day.
                ResaDeletedInfos deleted = tc.deleteNextResa(101);
                Assert.Equal(ResaDeletedInfos.Result.OK, deleted.result);
                Assert.Equal(date, deleted.date_repas_resa.Date);
                Assert.Equal(0, _conn.SelectInt(sqlResa));
            });
        }

        [Fact]
        public void KorrigoEnrolment_FirstBadgeShowsIndividual_AgreedCardEnrolled_KorrigoCardRefusedAsLyceeCard()
        {
            const string korrigo = "04A1B2C3D4E5";
            withKiosk("  <readerID>1</readerID>\n  <borneEnrollement>true</borneEnrollement>\n", null,
                new[] { "delete from BADGE", "delete from KORRIGO_ENROL" }, (tc, form) =>
            {
                // With borneEnrollement the enrolment window shows its welcome text first, before
                // any badge.
                Label accueil = waitControl<Label>("Passer votre carte lycéen pour vous identifier");
                Assert.IsType<KorrigoEnregistrementMain>(accueil.FindForm());
                type(form, Dupont);
                waitControl<Label>("DUPONT Jean");
                click(waitControl<Button>("Je suis d'accord"));
                waitControl<Label>("Déposer votre carte KorriGo sur le lecteur");
                type(form, korrigo);
                Assert.True(TestDatabase.waitFor(() => Application.OpenForms.Cast<Form>().ToArray().SelectMany(f => all(f))
                    .Any(c => c.Visible && c.Text.StartsWith("Merci de votre inscription")), 15000), "no enrolment shown");
                // The enrolment writes both a Korrigo BADGE row and a KORRIGO_ENROL row for
                // individual 101 with this card number.
                Assert.Equal(1, _conn.SelectInt("select count(*) from BADGE where INDIVIDU = 101 and KORRIGO = 1 and BADGE_NUM = '" + korrigo + "'"));
                Assert.Equal(1, _conn.SelectInt("select count(*) from KORRIGO_ENROL where INDIVIDU = 101 and CARTE_KORRIGO = '" + korrigo + "'"));

                click(waitControl<Button>("Terminer"));
                waitControl<Label>("Passer votre carte lycéen pour vous identifier");
                // The same card within 2 s would not be read again, so the test waits past that
                // window.
                Thread.Sleep(2100);
                type(form, korrigo);
                waitControl<Label>("Ce badge est un badge Korrigo et non un badge lycéen");
            });
        }

        [Fact]
        public void Tickets_PassageAndDrinkTicketsPrinted_PaperOutBlocks_SoundsWithoutDevice()
        {
            string[] sql =
            {
                "update PARAM_APPLI set BOISSONADD = 1",
                "update LECTEUR set BOISSONADD = 1 where ID = 1",
                "update TARIF set BOISSONADD = 1 where ID = 1001",
            };
            // Reset in the outer finally so later tests reload the parameters without the drink
            // option.
            CheckAccesGeneralParams.generalParams = null; // read again from this database
            byte paper = 18; // Custom TG status byte: paper engaged, not low; 114: no paper
            try
            {
                using (SerialStandIn com = new SerialStandIn(62))
                {
                    // The printer thread below stands in for the printer. It counts each
                    // "\x10\x04\x04" sequence received on port 62 as one status request and
                    // answers it with the current paper byte.
                    bool stop = false;
                    Thread printer = new Thread(() =>
                    {
                        int answered = 0;
                        while (!stop)
                        {
                            string sent = com.received(62);
                            // Example: 6 bytes of two such sequences in 20 received bytes give (20
                            // - 14) / 3 = 2 requests. answered keeps the running total, so each
                            // request gets exactly one reply.
                            int asked = (sent.Length - sent.Replace("\x10\x04\x04", "").Length) / 3;
                            for (; answered < asked; answered++)
                                com.write(62, new[] { paper });
                            Thread.Sleep(10);
                        }
                    });
                    // Background, so a failed Join cannot keep the test process alive. The finally
                    // block sets stop and joins.
                    printer.IsBackground = true;
                    printer.Start();
                    try
                    {
                        withKiosk("  <readerID>1</readerID>\n  <printerCom>62</printerCom>\n  <printTicketPassage>true</printTicketPassage>\n  <printerPaperEnd>1</printerPaperEnd>\n  <ticketTitre>Self MIVENIX</ticketTitre>\n",
                            null, sql, (tc, form) =>
                        {
                            BlockingCollection<CheckAccesInfos> results = new BlockingCollection<CheckAccesInfos>();
                            BlockingCollection<QUAMERAPaperStatut> statuts = new BlockingCollection<QUAMERAPaperStatut>();
                            tc.EventOnCheckAccesResult += (s, e) => results.Add(e.checkAccesInfos);
                            tc.paperStatutChangeEvent += (s, e) => statuts.Add(e.statut);
                            foreach (string wav in new[] { "accesOK.wav", "accesRefus.wav" }) // the panel's blank sounds, played where no sound device is
                                File.Copy(Path.Combine(Path.GetDirectoryName(TestDatabase.DatabaseFolder()), "005_TouchPanel", wav), app(wav), true);

                            type(form, Dupont);
                            CheckAccesInfos ca = take(results);
                            Assert.Equal(codeAcces.Passage_Autorise, ca.codeRetour);
                            Assert.True(ca.boissonAdd);
                            string ticket = "Self MIVENIX\n-----------------------\nDUPONT Jean\n";
                            // Waits until the passage ticket's header and the fixed closing bytes
                            // have both arrived. The drink voucher is part of the same output.
                            Assert.True(TestDatabase.waitFor(() => com.received(62).Contains(ticket) && com.received(62).EndsWith("\x1C\xC0\x34"), 10000), com.received(62));
                            string printed = com.received(62);
                            Assert.Contains("Bon pour une BOISSON", printed);
                            Assert.Contains("Pour : DUPONT Jean", printed);

                            type(form, Inconnu);
                            Assert.Equal(codeAcces.Badge_Inconnu, take(results).codeRetour);
                            // An unknown badge adds only one status request to the output and
                            // prints nothing.
                            Assert.Equal(printed + "\x10\x04\x04", com.received(62)); // the paper asked for, no ticket

                            // no paper: the badge is refused before any access check, the window says why
                            string before = passages();
                            // The printer thread reads paper on each reply, so from the next
                            // request on it answers 114.
                            paper = 114;
                            Thread.Sleep(2100);
                            type(form, Dupont);
                            QUAMERAPaperStatut statut = take(statuts);
                            Assert.Equal(QUAMERABool.boolfalse, statut.OK);
                            waitShown(form, "pas de papier engagé");
                            CheckAccesInfos none;
                            // No access result arrives within 1 s, because the paper check refuses
                            // the badge first.
                            Assert.False(results.TryTake(out none, 1000));
                            Assert.Equal(before, passages());
                            // The only row comes from the accepted badge, with NOMBRE empty. The
                            // unknown badge and the paper-out attempt added none.
                            Assert.Equal("101/1//0", before);
                        });
                    }
                    finally
                    {
                        stop = true;
                        printer.Join();
                    }
                }
            }
            finally
            {
                // Runs even if the test fails, so the parameters read here with BOISSONADD do not
                // leak into later tests.
                CheckAccesGeneralParams.generalParams = null;
            }
        }
    }
}
