/*
 * Tests the server's panel commands end to end on loopback. Each test builds a Site, which loads
 * exemple.sql into a fresh database, starts the server on Port and connects a panel client. The
 * test then sends one kind of command and checks the reply together with the rows or files the
 * server left behind. Site's steps run in a fixed order: data first, then config and port, then
 * the server, then the client. PanelSocket sends GET_COUNT_PASSAGE by itself, reading the result
 * code and then the buffer.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using QUAMERA;
using TouchPanel;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The server's commands for the panels (ManageClientBase.treatCommand), each sent by the panel's own client
    /// (ClientAcces over a ClientSocket, as TouchPanelClientObject makes it) to the real server object on loopback,
    /// against a fresh database holding database/exemple.sql (individual 101 DUPONT Jean, badge read 1234501017,
    /// reader 1 self, reader 3 gate).
    /// </summary>
    [Collection("Database")]
    public class ServeurCommandsTests
    {
        /// <summary>
        /// Differs from the 14512 used by ServeurJobsTests, so the two classes never meet on one
        /// port.
        /// </summary>
        private const int Port = 14570;
        /// <summary>
        /// The read number of individual 101's badge in exemple.sql; the tests check access and ask
        /// for wallets and reservations with it.
        /// </summary>
        private const string Badge101 = "1234501017";

        /// <summary>database with exemple.sql, the server listening on Port, a panel's client connected to it</summary>
        private sealed class Site : IDisposable
        {
            /// <summary>
            /// A new database for each Site, so no test sees rows or passages left by another; it
            /// is disposed last.
            /// </summary>
            public readonly TestDatabase Db = new TestDatabase();
            public readonly DataConnectionMIVENIX Conn;
            public readonly ClientAcces Client;
            private readonly ServeurCheckAcces _serveur;

            public Site()
            {
                // Every statement of exemple.sql runs before the server is created, so its first
                // command already finds the sample individual, readers and wallet.
                Conn = Db.Connect();
                foreach (string sql in TestDatabase.ReadScript("exemple.sql"))
                    Conn.Exec(sql);
                // The config is reloaded and the port set before ServeurCheckAcces and the client
                // are created, so both use Port.
                ServeurConfig.createFromXMLFile(true);
                SocketsParam.serverPort = Port;
                _serveur = new ServeurCheckAcces();
                // Created last, so it connects to a server that is already listening.
                Client = new ClientAcces(new ClientSocket("127.0.0.1"));
            }

            public void Dispose()
            {
                // Teardown runs in reverse order: the connection closes before the server stops,
                // and the database goes only once nothing uses it.
                Client.Dispose();
                _serveur.stop();
                Db.Dispose();
            }
        }

        /// <summary>the panel's client, for the one command no panel code sends (GET_COUNT_PASSAGE, the reader known by the connection)</summary>
        private sealed class PanelSocket : ClientSocket
        {
            /// <summary>
            /// The server learns this connection's reader from an earlier command on it; in the
            /// counting test that is getCountPassage(5).
            /// </summary>
            public PanelSocket() : base("127.0.0.1") { }

            /// <summary>
            /// Sends the bare command, requires GET_COUNT_PASSAGE_RESULT as the reply code, then
            /// decodes the following buffer as UTF-8 text and parses it into a CountPassage.
            /// </summary>
            public CountPassage getCountPassageOfConnection()
            {
                sendNewCommand(CheckAccesCommand.Command.GET_COUNT_PASSAGE);
                Assert.Equal(CheckAccesCommand.Command.GET_COUNT_PASSAGE_RESULT, getReponse());
                return CountPassage.countPassageFromString(Encoding.UTF8.GetString(waitReceiveBuffer()));
            }
        }

        /// <summary>
        /// GET_CONFIG works in two directions. The panel's values are saved to its
        /// LECTEUR_TOUCHPANEL row, unless DO_MAJ_CONFIG asks for the base's values to be sent back.
        /// </summary>
        [Fact]
        public void GetConfig_SavesThePanelsConfigToItsReaderRow_OrGivesItTheBasesOneWhenAsked()
        {
            using (Site s = new Site())
            {
                TouchPanelCongig panel = new TouchPanelCongig();
                panel.readerID = 1;
                panel.openRelayDelay_ms = 1500;

                // The server answers with a config for the same reader, carrying its own clock and
                // a DoMAJConfig flag.
                TouchPanelCongig fromServer = (TouchPanelCongig)s.Client.getConfig(panel);

                Assert.Equal(1, fromServer.readerID);
                Assert.False(fromServer.DoMAJConfig);
                Assert.Equal(1500, fromServer.openRelayDelay_ms);
                // The returned currentDateTime must be within 10 seconds of the test machine's
                // clock.
                Assert.True(Math.Abs((fromServer.currentDateTime - DateTime.Now).TotalSeconds) < 10);
                Assert.Equal(1500, s.Conn.SelectInt("select OPENRELAYDELAY_MS from LECTEUR_TOUCHPANEL where ID = 1"));
                // after each command the reader row gets the panel's connection
                Assert.StartsWith("127.0.0.1:", s.Conn.SelectString("select CONNEXION_INFO from LECTEUR where ID = 1"));

                // With DO_MAJ_CONFIG set, the panel's 1500 is not saved. The reply carries the
                // base's 800 with DoMAJConfig true, and the flag is reset to 0 so it is answered
                // only once.
                s.Conn.Exec("update LECTEUR_TOUCHPANEL set OPENRELAYDELAY_MS = 800, DO_MAJ_CONFIG = 1 where ID = 1");
                fromServer = (TouchPanelCongig)s.Client.getConfig(panel);

                Assert.True(fromServer.DoMAJConfig);
                Assert.Equal(800, fromServer.openRelayDelay_ms);
                Assert.Equal(800, s.Conn.SelectInt("select OPENRELAYDELAY_MS from LECTEUR_TOUCHPANEL where ID = 1"));
                Assert.Equal(0, s.Conn.SelectInt("select DO_MAJ_CONFIG from LECTEUR_TOUCHPANEL where ID = 1"));
            }
        }

        [Fact]
        public void AskActionToDo_GivesThePendingActionOnce_ThenNoCommand()
        {
            using (Site s = new Site())
            {
                // Action 2 waits on reader 1 and action 4 on reader 3; only reader 1 asks, so the
                // second action must stay pending.
                s.Conn.Exec("insert into TOUCHPANEL_ACTION (ID, \"ACTION\", LECTEUR, \"dateheure_ask\") values (1, 2, 1, current_timestamp)");
                s.Conn.Exec("insert into TOUCHPANEL_ACTION (ID, \"ACTION\", LECTEUR, \"dateheure_ask\") values (2, 4, 3, current_timestamp)");

                // Action code 2 comes back as ACTION_LOAD_INDIVIDU. Once it is recorded in
                // TOUCHPANEL_ACTION_DONE, asking again gives NO_COMMAND.
                Assert.Equal(CheckAccesCommand.Command.ACTION_LOAD_INDIVIDU, s.Client.getActionToDo(1));
                Assert.Equal(CheckAccesCommand.Command.NO_COMMAND, s.Client.getActionToDo(1));
                Assert.Equal(1, s.Conn.SelectInt("select count(*) from TOUCHPANEL_ACTION_DONE where ID = 1 and LECTEUR = 1"));
                Assert.Equal(0, s.Conn.SelectInt("select count(*) from TOUCHPANEL_ACTION_DONE where ID = 2"));
            }
        }

        /// <summary>
        /// Writes the photo into the photo database as an SQL hex literal built from BitConverter
        /// without dashes; for example, bytes 1, 2, 3 become x'010203'.
        /// </summary>
        private static void addPhoto(Site s, int individu, byte[] photo)
        {
            using (DataConnectionMIVENIXAndPhoto c = s.Db.ConnectWithPhoto())
            {
                c.getDataConnectionPhoto().Exec("insert into PHOTO (INDIVIDU, PHOTO) values (" + individu + ", x'" + BitConverter.ToString(photo).Replace("-", "") + "')");
            }
        }

        [Fact]
        public void Photo_ComesFromThePhotoDatabase_OneZeroByteWhenNone()
        {
            using (Site s = new Site())
            {
                // Seed 1 gives the same 10000 bytes on every run, so any changed byte in the
                // transfer fails the comparison.
                byte[] jpeg = new byte[10000];
                new Random(1).NextBytes(jpeg);
                addPhoto(s, 101, jpeg);

                Assert.Equal(jpeg, s.Client.getPhoto(101));
                // Individual 102 has no photo, and the reply is then a single zero byte rather
                // than an empty array.
                Assert.Equal(new byte[1], s.Client.getPhoto(102));
            }
        }

        [Fact]
        public void ListIndividus_WithOrWithoutPhotoDates_TheIndividualsFile_AndTheManualTextFile()
        {
            using (Site s = new Site())
            {
                // A second individual, without a photo, so the list has two entries and the photo
                // flag can differ between them.
                s.Conn.Exec("insert into INDIVIDU (ID, BADGE, NOM, PRENOM, STATUT, REGIME, DIVISION) values (102, 102, 'MARTIN', 'Paul', 1, 1, 1)");
                addPhoto(s, 101, new byte[] { 1, 2, 3 });

                // With false, photo dates are left out, so even 101, who has a photo, reports
                // none. With true, only 101 reports one.
                ListIndividuInfo list = s.Client.getListIndividus(false, null);
                Assert.Equal(2, list.count);
                Assert.False(list.getIndividu(101).havePhoto());
                ListIndividuInfo withPhoto = s.Client.getListIndividus(true, null);
                Assert.True(withPhoto.getIndividu(101).havePhoto());
                Assert.False(withPhoto.getIndividu(102).havePhoto());

                // Downloads the individuals text file and returns its path. The file is parsed
                // back with the same class and deleted before the checks.
                string file = s.Client.loadFichierIndividuFromServeur();
                ListIndividuInfo fromFile = new ListIndividuInfo();
                fromFile.loadFromTextFile(file);
                File.Delete(file);
                Assert.Contains("DUPONT", fromFile.getIndividu(101).NomPrenom);
                Assert.Contains("MARTIN", fromFile.getIndividu(102).NomPrenom);

                // The manual task writes the list to a text file through a module with its own
                // photo connection, without the socket, and reads it back.
                string manual = Path.Combine(s.Db.Folder, "liste.txt");
                ManageManualTask task = new ManageManualTask(new CheckAccesModuleTouchPanel(s.Db.ConnectWithPhoto()));
                task.listIndividusToTextFile(manual);
                Assert.Contains("MARTIN", task.textFileToListIndividus(manual).getIndividu(102).NomPrenom);
            }
        }

        [Fact]
        public void BadgesFile_HasOneLinePerBadge_DecryptedWhenTheTableIsCrypted()
        {
            using (Site s = new Site())
            {
                // where the panel's ClientAccesStream.loadFichiersBadgesFromServeur puts it
                string file = TouchPanelCongig.addToApplicationPath("badges.txt");
                // The first row is an individual's badge; the second is a technical badge with no
                // individual, type 2 and function 3.
                s.Conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU, TYPE_BADGE) values (101, '1234501017', 101, 0)");
                s.Conn.Exec("insert into BADGE (BADGE, BADGE_NUM, TYPE_BADGE, FONCTION_BADGES_TECH) values (0, '999003', 2, 3)");
                try
                {
                    s.Client.loadFichiersBadgesFromServeur();
                    // Each line holds the read number, badge, type and technical function,
                    // separated by semicolons; the individual's null function leaves the last
                    // field empty.
                    Assert.Equal(new[] { "1234501017;101;0;", "999003;0;2;3" }, File.ReadAllLines(file));

                    // Adds the crypted columns and fills them with CryptageTableBadge.crypt
                    // values. The expected lines do not change, so the file must carry decrypted
                    // numbers.
                    s.Conn.Exec("alter table BADGE add NUM_CRP varchar(50), add LU_CRP varchar(50)");
                    s.Conn.Exec("update BADGE set NUM_CRP = '" + CryptageTableBadge.crypt("101") + "', LU_CRP = '" + CryptageTableBadge.crypt("1234501017") + "' where INDIVIDU = 101");
                    s.Conn.Exec("update BADGE set NUM_CRP = '" + CryptageTableBadge.crypt("0") + "', LU_CRP = '" + CryptageTableBadge.crypt("999003") + "' where INDIVIDU is null");
                    // Called after the crypted columns exist and again in finally, so the second
                    // download and later tests start from the reset state.
                    BadgeResolutionTests.ResetBadgeTable();
                    s.Client.loadFichiersBadgesFromServeur();
                    Assert.Equal(new[] { "1234501017;101;0;", "999003;0;2;3" }, File.ReadAllLines(file));
                }
                finally
                {
                    BadgeResolutionTests.ResetBadgeTable();
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void LoadMAJ_SendsEachFileOfTheMAJFolder_ThenNofile()
        {
            using (Site s = new Site())
            {
                // The server sends what lies in MAJ under its application path. The panel client
                // writes into download under the panel's application path.
                string maj = QUAMERAFileNameFunctions.AddToApplicationPath("MAJ");
                string download = TouchPanelCongig.addToApplicationPath("download");
                Directory.CreateDirectory(maj);
                try
                {
                    // 100000 random bytes with seed 2, checked byte for byte, alongside a small
                    // text file.
                    byte[] big = new byte[100000];
                    new Random(2).NextBytes(big);
                    File.WriteAllBytes(Path.Combine(maj, "TouchPanel.exe"), big);
                    File.WriteAllText(Path.Combine(maj, "config.txt"), "version 2");

                    // True once every file of the folder has been received and the end of the list
                    // reached.
                    Assert.True(s.Client.loadFiles());

                    Assert.Equal(big, File.ReadAllBytes(Path.Combine(download, "TouchPanel.exe")));
                    Assert.Equal("version 2", File.ReadAllText(Path.Combine(download, "config.txt")));
                    // The connection still answers after the transfer, so the end of the file list
                    // left the stream in step.
                    Assert.True(s.Client.testConnexion());
                }
                finally
                {
                    // Both folders are removed even when an assertion fails, so a later run does
                    // not send stale files.
                    Directory.Delete(maj, true);
                    if (Directory.Exists(download)) Directory.Delete(download, true);
                }
            }
        }

        [Fact]
        public void SendFile_IsKept_AndASecoursFileIsImportedAsPassages()
        {
            using (Site s = new Site())
            {
                // Received files are kept in this folder, and a processed secours file is moved
                // into its secours_traités subfolder.
                string received = QUAMERAFileNameFunctions.AddToApplicationPath("fichiers_envoyés_par_touchpanel");
                // The name follows the secours_<reader>_<date>_<time>.sec pattern, with reader 1,
                // so the server treats it as a secours file.
                string name = "secours_1_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".sec";
                string sec = Path.Combine(s.Db.Folder, name);
                string other = Path.Combine(s.Db.Folder, "journal.txt");
                // One passage names the badge, the other only the user ID, at 7:00 and 8:00 today;
                // both must end up as passages of individual 101.
                PassageInfos byBadge = new PassageInfos();
                byBadge.badge = Badge101;
                byBadge.jourHeure = DateTime.Today.AddHours(7);
                byBadge.service = Service.C_Restauration;
                PassageInfos byId = new PassageInfos();
                byId.userID = 101;
                byId.jourHeure = DateTime.Today.AddHours(8);
                byId.service = Service.C_Restauration;
                // A heading line comes first, then one Secours.toLine per passage.
                File.WriteAllLines(sec, new[] { "Passages secours", Secours.toLine(byBadge), Secours.toLine(byId) });
                File.WriteAllText(other, "journal du terminal");
                try
                {
                    TouchPanelCongig panel = new TouchPanelCongig();
                    panel.readerID = 1;
                    s.Client.getConfig(panel); // the server knows the connection's reader from GET_CONFIG
                    s.Client.sendFile(other);
                    s.Client.sendFile(sec);

                    // The import is awaited by polling up to 10 s for the file to appear in
                    // secours_traités.
                    Assert.True(TestDatabase.waitFor(() => File.Exists(Path.Combine(received, "secours_traités", name)), 10000));
                    Assert.Equal("journal du terminal", File.ReadAllText(Path.Combine(received, "journal.txt")));
                    // Both lines give passages of individual 101; the one by badge was resolved to
                    // him. The date is today, the times are 7:00 and 8:00, and the reader is 1,
                    // the connection's.
                    DataRowCollection p = s.Conn.Select("select * from PASSAGE where INDIVIDU = 101 order by HEURE").Rows;
                    Assert.Equal(2, p.Count);
                    Assert.Equal(DateTime.Today, (DateTime)p[0]["JOUR"]);
                    Assert.Equal(TimeSpan.FromHours(7), ((DateTime)p[0]["HEURE"]).TimeOfDay);
                    Assert.Equal(TimeSpan.FromHours(8), ((DateTime)p[1]["HEURE"]).TimeOfDay);
                    Assert.Equal(1, (int)p[0]["LECTEUR"]);
                }
                finally
                {
                    if (Directory.Exists(received)) Directory.Delete(received, true);
                }
            }
        }

        [Fact]
        public void CountPassage_OfTheReaderAndOfTheService_ForTheGivenReaderOrTheConnectionsOne()
        {
            using (Site s = new Site())
            {
                // Reader 5 is a second entry on service 3; with reader 3 the service count reaches
                // 2 while each reader has 1.
                s.Conn.Exec("insert into LECTEUR (ID, DESIGNATION, SERVICE, ENTREE) values (5, 'Portail 2', 3, 1)");
                Assert.Equal(codeAcces.Passage_Autorise, s.Client.checkBadge(Badge101, 3).codeRetour);
                Assert.Equal(codeAcces.Passage_Autorise, s.Client.checkBadge(Badge101, 5).codeRetour);

                // For reader 3: its own passage gives 1 on the reader, and the passages of readers
                // 3 and 5 give 2 on the service.
                CountPassage c = s.Client.getCountPassage(3);
                Assert.Equal(1, c.countPassageOnReader);
                Assert.Equal(2, c.countPassageOnService);

                using (PanelSocket panel = new PanelSocket())
                {
                    // This call makes reader 5 the connection's reader, so the command without a
                    // reader then counts reader 5: 1 on the reader, 2 on the service.
                    panel.getCountPassage(5);
                    c = panel.getCountPassageOfConnection();
                    Assert.Equal(1, c.countPassageOnReader);
                    Assert.Equal(2, c.countPassageOnService);
                }
            }
        }

        [Fact]
        public void SavePassageDone_WritesThePassage_AnswersTheCodeOnlyWhenAsked()
        {
            using (Site s = new Site())
            {
                // A manual passage of individual 101 on reader 1, one count.
                PassageInfos p = new PassageInfos();
                p.userID = 101;
                p.readerID = 1;
                p.count = 1;
                p.isManuel = true;

                // With true the server answers Passage_Autorise; with false no answer is read and
                // the client returns NotDefined.
                Assert.Equal(codeAcces.Passage_Autorise, s.Client.savePassageDone(p, true));
                Assert.Equal(codeAcces.NotDefined, s.Client.savePassageDone(p, false));
                // A command that reads its answer still works after the unanswered one, so the
                // stream stayed in step.
                Assert.True(s.Client.testConnexion());
                // Both calls write a passage; the count is polled up to 5 s until two accepted
                // rows exist.
                Assert.True(TestDatabase.waitFor(() => s.Conn.SelectInt("select count(*) from PASSAGE where INDIVIDU = 101 and LECTEUR = 1 and REFUS = 0") == 2, 5000));
            }
        }

        [Fact]
        public void IndividuInfosSolde_GivesTheWalletsOfTheBadgesHolder()
        {
            using (Site s = new Site())
            {
                // The wallet of exemple.sql's individual 101 holds 20 tickets, and no pre-payment
                // is waiting yet.
                IndivInfoSolde solde = s.Client.getIndivInfoSolde(new SendCheckAccesInfo(Badge101, 1));

                Assert.Equal(101, solde.ID);
                Assert.Contains("DUPONT", solde.NomPrenom);
                Assert.Equal(20m, solde.soldeTicket);
                Assert.Equal(0, solde.NPreEncaissement);
            }
        }

        [Fact]
        public void SavePreEncaissement_WritesAPrePaymentWaitingToBeProcessed()
        {
            using (Site s = new Site())
            {
                Encaissement e = new Encaissement();
                e.individu = 101;
                e.montant = 15.50m;
                // C_Restauration is stored as 1 in the SERVICE column.
                e.service = Service.C_Restauration;
                e.sous_service = 2;

                Assert.True(s.Client.savePreEncaissement(e));

                DataRow row = s.Conn.Select("select * from PRE_ENCAISSEMENT").Rows[0];
                Assert.Equal(101, (int)row["INDIVIDU"]);
                Assert.Equal(15.50m, (decimal)row["MONTANT"]);
                Assert.Equal(1, (int)row["SERVICE"]);
                Assert.Equal(2, (int)row["SOUS_SERVICE"]);
                // The new pre-payment now shows in the badge holder's wallet info as one waiting.
                Assert.Equal(1, s.Client.getIndivInfoSolde(new SendCheckAccesInfo(Badge101, 1)).NPreEncaissement);
            }
        }

        [Fact]
        public void IndividuInfos_ThenKorrigoEnrolment_TheNewCardPasses_TheSchoolBadgeIsDeactivated()
        {
            using (Site s = new Site())
            {
                const string korrigo = "2500000000012345";
                // The school badge row that the enrolment is expected to deactivate.
                s.Conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU) values (101, '1234501017', 101)");

                IndivInfoBase indiv = s.Client.getIndivInfos(new SendCheckAccesInfo(Badge101, 1));
                Assert.Equal(101, indiv.ID);
                Assert.Contains("DUPONT", indiv.NomPrenom);

                // An empty string means success. Enrolling the same card again returns a message
                // containing "déjà".
                Assert.Equal("", s.Client.enrollerBadge(101, korrigo));
                Assert.Contains("déjà", s.Client.enrollerBadge(101, korrigo));

                // The new card row takes individual 101's badge number and is flagged KORRIGO. The
                // old read number becomes INACTIF, and KORRIGO_ENROL links the new card to the
                // school badge.
                DataRow card = s.Conn.Select("select * from BADGE where BADGE_NUM = '" + korrigo + "'").Rows[0];
                Assert.Equal(101, (int)card["BADGE"]);
                Assert.Equal(101, (int)card["INDIVIDU"]);
                Assert.Equal(1, (int)card["KORRIGO"]);
                Assert.Equal(1, s.Conn.SelectInt("select INACTIF from BADGE where BADGE_NUM = '1234501017'"));
                DataRow enrol = s.Conn.Select("select * from KORRIGO_ENROL").Rows[0];
                Assert.Equal(101, (int)enrol["INDIVIDU"]);
                Assert.Equal(korrigo, (string)enrol["CARTE_KORRIGO"]);
                Assert.Equal("1234501017", (string)enrol["CARTE_LYCEE"]);

                // The enrolled card now passes at reader 1.
                Assert.Equal(codeAcces.Passage_Autorise, s.Client.checkBadge(korrigo, 1).codeRetour);
                // an individual without a school badge row: his new card stays active
                s.Conn.Exec("insert into INDIVIDU (ID, BADGE, NOM, PRENOM, STATUT, REGIME, DIVISION) values (102, 102, 'MARTIN', 'Paul', 1, 1, 1)");
                // Individual 102 has no BADGE row, so nothing is deactivated and his new card
                // passes at reader 3.
                Assert.Equal("", s.Client.enrollerBadge(102, "2500000000067890"));
                Assert.Equal(codeAcces.Passage_Autorise, s.Client.checkBadge("2500000000067890", 3).codeRetour);
                // Asking for enrolment info with an already enrolled card fails, with a message
                // that mentions Korrigo.
                SendCheckAccesInfo withKorrigo = new SendCheckAccesInfo(korrigo, 1);
                withKorrigo.isKorrigoEnrol = true;
                Assert.Contains("Korrigo", Assert.ThrowsAny<Exception>(() => s.Client.getIndivInfos(withKorrigo)).Message);
            }
        }

        [Fact]
        public void Reservations_ReadSavedAndTheNextOneDeleted()
        {
            using (Site s = new Site())
            {
                // Reader 4 is a reservation terminal on service 4 for prestation 10, meal 2.
                DateTime tomorrow = DateTime.Today.AddDays(1);
                s.Conn.Exec("insert into SERVICE (ID, DESIGNATION, ACTIF) values (4, 'Réservation', 1)");
                s.Conn.Exec("insert into LECTEUR (ID, DESIGNATION, SERVICE, PRESTATION_RESA, REPAS) values (4, 'Borne résa', 4, 10, 2)");
                // tomorrow's lunch can be reserved until tomorrow 23:59 (week-relative times: 1899-12-30 + day of the week, Monday 1)
                int jour = QUAMERADateTime.DayOfWeek_Lundi1(tomorrow);
                s.Conn.Exec("insert into RESA_JOURS (DEBUT, FIN, JOUR_RESERVER, PRESTATION) values ('12-30-1899 00:00:00', "
                    + QUAMERAFirebird.ToSQLJourHeure(Resa_jours_list.date0.AddDays(jour).AddMinutes(23 * 60 + 59)) + ", " + jour + ", 10)");

                // The badge is accepted at the reservation terminal and has no reservation yet.
                IndividuResaInfos infos = s.Client.getIndividuResaInfos(new SendCheckAccesInfo(Badge101, 4));
                Assert.Equal(codeAcces.Passage_Autorise, infos.codeRetour);
                Assert.Equal(101, infos.individuInfos.ID);
                Assert.Empty(infos.resas);

                // A reservation for tomorrow's meal 2, made now at reader 4; the server marks it
                // enregistrer when it saves it.
                ResaInfos resa = new ResaInfos();
                resa.jourReserved = tomorrow;
                resa.jourOfResa = DateTime.Now;
                resa.lecteur = 4;
                resa.repas = 2;
                infos.resas.Add(resa);
                IndividuResaInfos saved = s.Client.saveIndividuResa(infos);
                Assert.Equal(codeAcces.Passage_Autorise, ((ResaInfos)saved.resas[0]).codeRetour);
                Assert.True(((ResaInfos)saved.resas[0]).enregistrer);

                // Reading again returns exactly the saved reservation.
                infos = s.Client.getIndividuResaInfos(new SendCheckAccesInfo(Badge101, 4));
                Assert.Equal(tomorrow, ((ResaInfos)Assert.Single(infos.resas)).jourReserved);

                // Deletes the earliest coming reservation of individual 101 on reader 4 and
                // reports its meal date.
                ResaDeletedInfos deleted = s.Client.deleteNextResa(101, 4);
                Assert.Equal(ResaDeletedInfos.Result.OK, deleted.result);
                Assert.Equal(tomorrow, deleted.date_repas_resa);
                Assert.Equal(20m, deleted.soldeService); // the restaurant wallet, without the deleted reservation
                // The reservation was stored as a PASSAGE row with DATE_REPAS_RESA, and deleting
                // it removed that row.
                Assert.Equal(0, s.Conn.SelectInt("select count(*) from PASSAGE where DATE_REPAS_RESA is not null"));
                // With nothing left to delete, the result is resa_not_found.
                Assert.Equal(ResaDeletedInfos.Result.resa_not_found, s.Client.deleteNextResa(101, 4).result);
            }
        }
    }
}
