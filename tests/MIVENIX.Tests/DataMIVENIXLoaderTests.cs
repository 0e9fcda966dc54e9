/*
 * Integration tests for the static DataMIVENIXLoader helpers on the shared TestDatabase: reader
 * settings, reader connection info, open hours of uncontrolled prestations, photos, passage counts
 * and meal lookups. Each test writes its rows through DataConnectionMIVENIX, using its own
 * readers, services and ids, then calls the loader and checks the result. insertPassage builds
 * PASSAGE rows from SQL literals made by QUAMERAFirebird. ensureRepas seeds the two meals once for
 * the whole database, and countOf searches the per-reader count table the loader returns.
 */
using System;
using FirebirdSql.Data.FirebirdClient;
using QUAMERA;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// DataMIVENIXLoader against a fresh database built from database/schema.sql and photos.sql.
    /// Each test uses its own readers, services and ids so that they share one database.
    /// </summary>
    [Collection("Database")]
    public class DataMIVENIXLoaderTests : IClassFixture<TestDatabase>
    {
        /// <summary>
        /// Fixture shared by all tests in the class.
        /// </summary>
        private readonly TestDatabase _db;

        /// <summary>
        /// xUnit passes in the class fixture.
        /// </summary>
        public DataMIVENIXLoaderTests(TestDatabase db)
        {
            _db = db;
        }

        /// <summary>
        /// Takes the next PASSAGE id from getID and builds JOUR and HEURE from the same DateTime.
        /// NullIfZero is applied to reader, meal and prestation, so passing 0 leaves them without a
        /// value; the regularisation row further down relies on this.
        /// </summary>
        private static void insertPassage(DataConnectionMIVENIX conn, DateTime jour, int lecteur, int service, int refus, int forced, int idrepas, int prestation)
        {
            long id = conn.getID("PASSAGE");
            conn.Exec("insert into PASSAGE (ID, JOUR, HEURE, LECTEUR, SERVICE, REFUS, FORCED, IDREPAS, PRESTATION) values ("
                + id + "," + QUAMERAFirebird.ToSQLJour(jour) + "," + QUAMERAFirebird.ToSQLHeure(jour) + ","
                + QUAMERAFirebird.NullIfZero(lecteur) + "," + service + "," + refus + "," + forced + ","
                + QUAMERAFirebird.NullIfZero(idrepas) + "," + QUAMERAFirebird.NullIfZero(prestation) + ")");
        }

        /// <summary>
        /// Meals are inserted only while REPAS is empty, because tests share one database and a
        /// second insert of the same ids would collide. Meal 2 runs 11:00–14:00 and meal 4 runs
        /// 18:00–21:00.
        /// </summary>
        private static void ensureRepas(DataConnectionMIVENIX conn)
        {
            if (conn.SelectInt("select count(*) from REPAS") == 0)
            {
                conn.Exec("insert into REPAS (ID, DESIGNATION, HEURE_DEBUT, HEURE_FIN) values (2, 'Déjeuner', '12-30-1899 11:00:00', '12-30-1899 14:00:00')");
                conn.Exec("insert into REPAS (ID, DESIGNATION, HEURE_DEBUT, HEURE_FIN) values (4, 'Dîner', '12-30-1899 18:00:00', '12-30-1899 21:00:00')");
            }
        }

        /// <summary>
        /// Scans the rows of [reader, count] pairs. It returns -1 when the reader has no row, which
        /// tells a missing reader apart from a count of 0.
        /// </summary>
        private static int countOf(int[,] counts, int reader)
        {
            for (int i = 0; i < counts.GetLength(0); i++)
            {
                if (counts[i, 0] == reader)
                {
                    return counts[i, 1];
                }
            }
            return -1;
        }

        // ---------- reader ----------

        [Fact]
        public void LoadReader_NullColumnsTakeTheGeneralValues_UnknownReaderIsLeftAsIs()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // Reader 12 has only a designation, so every other column is NULL.
            conn.Exec("insert into LECTEUR (ID, DESIGNATION) values (12, 'Self')");
            ReaderBase reader = new ReaderBase(12);
            ReaderBase unknown = new ReaderBase(-5);

            // LoadReader fills the given ReaderBase in place. Reader -5 has no row in LECTEUR.
            DataMIVENIXLoader.LoadReader(conn, reader);
            DataMIVENIXLoader.LoadReader(conn, unknown);

            Assert.Equal("Self", reader.name);
            // The NULL columns below map to the general values: restauration service, no
            // off-reservation service, entry not defined, and the general photo and balance flags.
            Assert.Equal(Service.C_Restauration, reader.service);
            Assert.Equal(Service.C_NoService, reader.service_hors_resa);
            Assert.Equal(QUAMERABool.notDefined, reader.entree);
            Assert.Equal(ReaderBase.displayPhotoGeneral, reader.display_photo);
            Assert.Equal(ReaderBase.displaySoldeGeneral, reader.display_solde);
            Assert.False(reader.noRecordPassage);
            Assert.Equal(0, reader.AntiPassBack_sec);
            // The unknown reader keeps its constructor values: an empty name and display_solde
            // true.
            Assert.Equal("", unknown.name);
            Assert.True(unknown.display_solde);
        }

        [Fact]
        public void setReaderConnexionInfo_WritesTheLastConnectionOfTheReader()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            conn.Exec("insert into LECTEUR (ID, DESIGNATION) values (13, 'Panel 13')");

            DataMIVENIXLoader.setReaderConnexionInfo(conn, 13, "127.0.0.1:50123");
            Assert.Equal("127.0.0.1:50123", conn.SelectString("select CONNEXION_INFO from LECTEUR where ID = 13"));
            // Without a model argument, MODELE_TOUCHPANEL stays NULL.
            Assert.Equal(0, conn.SelectInt("select count(*) from LECTEUR where ID = 13 and MODELE_TOUCHPANEL is not null"));

            DataMIVENIXLoader.setReaderConnexionInfo(conn, 13, "127.0.0.1:50124", ModeleTouchPanel.PCWindows);
            Assert.Equal("127.0.0.1:50124", conn.SelectString("select CONNEXION_INFO from LECTEUR where ID = 13"));
            Assert.Equal((int)ModeleTouchPanel.PCWindows, conn.SelectInt("select MODELE_TOUCHPANEL from LECTEUR where ID = 13"));
            // DATE_CONNEXION is set to about now; the five-minute margin allows for clock drift
            // between the test and the server.
            Assert.True((DateTime.Now - conn.SelectDateTime("select DATE_CONNEXION from LECTEUR where ID = 13")).TotalMinutes < 5);
        }

        [Fact]
        public void loadPrestationAccesNoControl_GivesTheOpenHoursOfEachReader()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // Prestation 60 is uncontrolled (NO_CONTROL 1) and 61 is controlled.
            conn.Exec("insert into PRESTATION (ID, DESIGNATION, SERVICE, NO_CONTROL) values (60, 'Accès libre matin', 3, 1)");
            conn.Exec("insert into PRESTATION (ID, DESIGNATION, SERVICE, NO_CONTROL) values (61, 'Accès contrôlé', 3, 0)");
            // Access 601 opens Monday and Wednesday; access 611 opens Monday only.
            conn.Exec("insert into ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, LUNDI, MERCREDI) values (601, 60, 1, 60, 1, 1)");
            conn.Exec("insert into ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, LUNDI) values (611, 61, 1, 61, 1)");
            conn.Exec("insert into HEURE_ACCES (ACCES, HEURE_DEBUT, HEURE_FIN) values (601, '12-30-1899 07:30:00', '12-30-1899 08:30:00')");
            conn.Exec("insert into HEURE_ACCES (ACCES, HEURE_DEBUT, HEURE_FIN) values (611, '12-30-1899 10:00:00', '12-30-1899 11:00:00')");
            // Only prestation 60 is linked to a reader, 21.
            conn.Exec("insert into PRESTATION_LECTEUR (PRESTATION, LECTEUR) values (60, 21)");

            // Readers are passed as a comma-separated id string.
            AccesHebdoLecteurList list = DataMIVENIXLoader.loadPrestationAccesNoControl(conn, "21,22");

            // There is one entry: 61 is controlled, and reader 22 has no linked prestation.
            Assert.Single(list.list);
            Assert.Equal(21, list.list[0].idlecteur);
            // 2024-01-15 is a Monday.
            DateTime monday = new DateTime(2024, 1, 15);
            Assert.True(list.jourHeureOpenOnLecteur(monday.AddHours(8), 21));
            // Wednesday at 07:30 counts, so the start of the range is inclusive.
            Assert.True(list.jourHeureOpenOnLecteur(monday.AddDays(2).AddHours(7.5), 21));
            // 10:30 falls only in the hours of the controlled prestation 61, so it is closed.
            Assert.False(list.jourHeureOpenOnLecteur(monday.AddHours(10.5), 21));
            // Tuesday has no access row.
            Assert.False(list.jourHeureOpenOnLecteur(monday.AddDays(1).AddHours(8), 21));
            Assert.False(list.jourHeureOpenOnLecteur(monday.AddHours(8), 22));
            // The text lists the reader id, then each open day with its hours, separated by "/".
            Assert.Equal("lecteur:21|lun,07:30-08:30/mer,07:30-08:30/[", list.ToString());
            // An empty reader string gives an empty list.
            Assert.Empty(DataMIVENIXLoader.loadPrestationAccesNoControl(conn, "").list);
        }

        // ---------- photos ----------

        [Fact]
        public void GetPhoto_havePhoto_ReadThePhotoDatabase()
        {
            DataConnectionMIVENIX photo = _db.ConnectWithPhoto().getDataConnectionPhoto();
            byte[] jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0, 4, 0xFF, 0xD9 };
            // The photo is written through a raw FbConnection with a binary parameter, so the
            // bytes go in unchanged.
            using (FbConnection c = new FbConnection(TestDatabase.ConnectionString(_db.PhotoFile)))
            {
                c.Open();
                FbCommand cmd = new FbCommand("insert into PHOTO (INDIVIDU, PHOTO, DATE_PHOTO) values (71, @photo, '06-01-2024 10:20:00')", c);
                cmd.Parameters.Add("@photo", FbDbType.Binary).Value = jpeg;
                cmd.ExecuteNonQuery();
            }

            // GetPhoto returns the stored bytes, and havePhoto returns DATE_PHOTO.
            Assert.Equal(jpeg, DataMIVENIXLoader.GetPhoto(photo, 71));
            Assert.Equal(new DateTime(2024, 6, 1, 10, 20, 0), DataMIVENIXLoader.havePhoto(photo, 71));
            // An individual with no photo gives null and getNullDate(). A null connection gives
            // the same results without throwing.
            Assert.Null(DataMIVENIXLoader.GetPhoto(photo, 72));
            Assert.Equal(MIVENIXCommon.getNullDate(), DataMIVENIXLoader.havePhoto(photo, 72));
            Assert.Null(DataMIVENIXLoader.GetPhoto(null, 71));
            Assert.Equal(MIVENIXCommon.getNullDate(), DataMIVENIXLoader.havePhoto(null, 71));
        }

        // ---------- passage counts ----------

        [Fact]
        public void getCountPassage_CountsTodaysAcceptedPassagesOfTheService()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // All rows use today except the one moved back a day.
            DateTime now = DateTime.Now;
            int service = (int)Service.C_Cafeteria;
            insertPassage(conn, now, 31, service, 0, 0, 0, 80);
            insertPassage(conn, now, 31, service, 5, 1, 0, 80);     // refused then forced: counted
            insertPassage(conn, now, 31, service, 5, 0, 0, 80);     // refused: not counted
            insertPassage(conn, now, 32, service, 0, 0, 0, 81);
            insertPassage(conn, now, 0, service, 0, 0, 0, 80);      // regularisation, no reader
            insertPassage(conn, now.AddDays(-1), 31, service, 0, 0, 0, 80);
            insertPassage(conn, now, 31, (int)Service.C_Frais, 0, 0, 0, 80);

            // With the flag true, rows 400, 401 (forced), 403 and 404 count, giving 4. Row 402 is
            // refused, 405 is yesterday and 406 is another service. With false, the reader-less
            // row 404 drops out, giving 3.
            Assert.Equal(4, DataMIVENIXLoader.getCountPassage(conn, Service.C_Cafeteria, true, new int[0]));
            Assert.Equal(3, DataMIVENIXLoader.getCountPassage(conn, Service.C_Cafeteria, false, new int[0]));
            // Filtering on reader 31 with true keeps 400, 401 and the reader-less 404, giving 3.
            // With false, it keeps 400 and 401, giving 2.
            Assert.Equal(3, DataMIVENIXLoader.getCountPassage(conn, Service.C_Cafeteria, true, new[] { 31 }));
            Assert.Equal(2, DataMIVENIXLoader.getCountPassage(conn, Service.C_Cafeteria, false, new[] { 31 }));
            Assert.Equal(3, DataMIVENIXLoader.getCountPassage(conn, Service.C_Cafeteria, false, new[] { 31, 32 }));
            // Prestation 80 with readers 31 and 32 and false keeps 400 and 401, giving 2. Reader
            // 32's row uses prestation 81.
            Assert.Equal(2, DataMIVENIXLoader.getCountPassageOfPrestation(conn, Service.C_Cafeteria, false, new[] { 31, 32 }, 80));
            // With a null reader array, no reader filter is applied: 400, 401 and 404 give 3.
            Assert.Equal(3, DataMIVENIXLoader.getCountPassageOfPrestation(conn, Service.C_Cafeteria, true, null, 80));
        }

        [Fact]
        public void getCountPassageByReader_CountsPerReader_OnlyTheCurrentMealInRestauration()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            ensureRepas(conn);
            // Noon today falls inside lunch, 11:00–14:00.
            DateTime midi = DateTime.Today.AddHours(12);
            int resto = (int)Service.C_Restauration;
            int acces = (int)Service.C_Acces;
            // Reader 41 has two lunches, 42 has one lunch and one dinner, and 43 has one accepted
            // and one refused access.
            insertPassage(conn, midi, 41, resto, 0, 0, 2, 0);
            insertPassage(conn, midi, 41, resto, 0, 0, 2, 0);
            insertPassage(conn, midi, 42, resto, 0, 0, 2, 0);
            insertPassage(conn, midi, 42, resto, 0, 0, 4, 0);
            insertPassage(conn, midi, 43, acces, 0, 0, 0, 0);
            insertPassage(conn, midi, 43, acces, 3, 0, 0, 0);

            int repas = 0;
            // With repas at 0, the method works out the current meal from the hour, writes 2 back,
            // and counts only that meal.
            int[,] counts = DataMIVENIXLoader.getCountPassageByReader(conn, Service.C_Restauration, midi, ref repas);
            Assert.Equal(2, repas);
            Assert.Equal(2, countOf(counts, 41));
            Assert.Equal(1, countOf(counts, 42));
            // Reader 43 is another service, so it has no row.
            Assert.Equal(-1, countOf(counts, 43));

            // A non-zero repas is used as given: only 42's dinner is counted.
            repas = 4;
            counts = DataMIVENIXLoader.getCountPassageByReader(conn, Service.C_Restauration, midi, ref repas);
            Assert.Equal(1, countOf(counts, 42));
            Assert.Equal(-1, countOf(counts, 41));

            repas = 0;
            counts = DataMIVENIXLoader.getCountPassageByReader(conn, Service.C_Acces, midi, ref repas);
            // The access service has no meal, so repas stays 0, and the refused row is excluded,
            // leaving one row with count 1.
            Assert.Equal(0, repas);
            Assert.Equal(1, counts.GetLength(0));
            Assert.Equal(1, countOf(counts, 43));
        }

        [Fact]
        public void getCurrentRepasWithCompte_MealOfTheHour_OrTheLastEndedOne()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            ensureRepas(conn);
            DateTime day = new DateTime(2024, 5, 6);

            // 12:30 falls inside lunch, giving 2, and 19:00 falls inside dinner, giving 4.
            Assert.Equal(2, DataMIVENIXLoader.getCurrentRepasWithCompte(conn, day.AddHours(12.5), false));
            Assert.Equal(4, DataMIVENIXLoader.getCurrentRepasWithCompte(conn, day.AddHours(19), true));
            // At 15:00, between meals, false gives 0, while true falls back to the last meal that
            // ended: lunch, 2.
            Assert.Equal(0, DataMIVENIXLoader.getCurrentRepasWithCompte(conn, day.AddHours(15), false));
            Assert.Equal(2, DataMIVENIXLoader.getCurrentRepasWithCompte(conn, day.AddHours(15), true));
            Assert.Equal(4, DataMIVENIXLoader.getCurrentRepasWithCompte(conn, day.AddHours(22), true));
            // At 07:00 no meal has ended yet, so even true gives 0.
            Assert.Equal(0, DataMIVENIXLoader.getCurrentRepasWithCompte(conn, day.AddHours(7), true));
        }

        [Fact]
        public void getNextJourOfRepas_FirstDayAfterTodayWithReservations_ElseTomorrow()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            int resa = (int)Service.C_Reservation;
            // Accepted reservations for meal 6 are dated today +5, +3 and -1.
            foreach (int days in new[] { 5, 3, -1 })
            {
                long id = conn.getID("PASSAGE");
                conn.Exec("insert into PASSAGE (ID, JOUR, SERVICE, REFUS, FORCED, IDREPAS, DATE_REPAS_RESA) values (" + id + ", "
                    + QUAMERAFirebird.ToSQLJour(DateTime.Today) + ", " + resa + ", 0, 0, 6, "
                    + QUAMERAFirebird.ToSQLJour(DateTime.Today.AddDays(days)) + ")");
            }
            // A refused reservation for today +2 must be ignored.
            long refused = conn.getID("PASSAGE");
            conn.Exec("insert into PASSAGE (ID, JOUR, SERVICE, REFUS, FORCED, IDREPAS, DATE_REPAS_RESA) values (" + refused + ", "
                + QUAMERAFirebird.ToSQLJour(DateTime.Today) + ", " + resa + ", 7, 0, 6, " + QUAMERAFirebird.ToSQLJour(DateTime.Today.AddDays(2)) + ")");

            // The past date (-1) and the refused date (+2) are skipped, leaving +3 as the
            // earliest.
            Assert.Equal(DateTime.Today.AddDays(3), DataMIVENIXLoader.getNextJourOfRepas(conn, 6));
            // Meal 8 has no reservations, so the result falls back to tomorrow.
            Assert.Equal(DateTime.Today.AddDays(1), DataMIVENIXLoader.getNextJourOfRepas(conn, 8));
        }
    }
}
