/*
 * Integration tests that run DataConnectionMIVENIX against a real Firebird database from the
 * TestDatabase fixture. They check connection settings, the query helpers and their null and empty
 * cases, row counts from Exec, id generation, transactions and schema lookups. Each test opens its
 * own connection with _db.Connect(), writes rows under ids no other test uses, then reads them
 * back. Many asserts check that the connection is Closed after a call, so outside a transaction
 * each helper opens and closes per call. countFromOtherConnection reads through a separate raw
 * connection to show what other sessions see.
 */
using System;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// DataConnectionMIVENIX against a fresh Firebird database (database/schema.sql), connected the way the
    /// programs connect (PelmenoCSv2.ini in the application folder).
    /// </summary>
    [Collection("Database")]
    public class DataConnectionTests : IClassFixture<TestDatabase>
    {
        /// <summary>
        /// Shared fixture instance; supplies the data file paths and the Connect helpers.
        /// </summary>
        private readonly TestDatabase _db;

        /// <summary>
        /// xUnit passes in the one TestDatabase created for this class fixture.
        /// </summary>
        public DataConnectionTests(TestDatabase db)
        {
            _db = db;
        }

        /// <summary>
        /// Uses a plain FbConnection on the same data file, independent of DataConnectionMIVENIX,
        /// so the count shows only what another session can see. The using block disposes it, and
        /// Convert.ToInt32 turns the bigint of count(*) into an int.
        /// </summary>
        private int countFromOtherConnection(string sql)
        {
            using (FbConnection c = new FbConnection(TestDatabase.ConnectionString(_db.DataFile)))
            {
                c.Open();
                return Convert.ToInt32(new FbCommand(sql, c).ExecuteScalar());
            }
        }

        // ---------- connection ----------

        [Fact]
        public void Connect_TakesDatabaseUserAndPasswordFromPelmenoIni()
        {
            DataConnectionMIVENIX conn = _db.Connect();

            // GetDBConnect must return the same server:path string the fixture built.
            Assert.Equal(_db.DBConnect, conn.GetDBConnect());
            Assert.Equal(1, conn.SelectInt("select 1 from rdb$database"));
            // Trim removes any padding on the user name the server returns.
            Assert.Equal("CLIENT", conn.SelectString("select current_user from rdb$database").Trim());
            Assert.True(conn.isConnectionOK());
        }

        [Fact]
        public void ConnectWithPhoto_OpensPhotosGdbBesideTheMainDatabase()
        {
            // ConnectWithPhoto opens a second connection, which getDataConnectionPhoto hands back.
            DataConnectionMIVENIX photo = _db.ConnectWithPhoto().getDataConnectionPhoto();

            Assert.NotNull(photo);
            // The photo connection uses the Firebird server:path form, pointing at the photo file.
            Assert.Equal(TestDatabase.Server + ":" + _db.PhotoFile, photo.GetDBConnect());
            // A fresh photo database has an empty PHOTO table.
            Assert.Equal(0, photo.SelectInt("select count(*) from PHOTO"));
        }

        // ---------- Select ----------

        [Fact]
        public void Select_ReturnsTheRowsAndClosesTheConnection()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            conn.Exec("insert into DIVISION (ID, DESIGNATION) values (101, '6e A')");
            conn.Exec("insert into DIVISION (ID, DESIGNATION) values (102, 'Terminale B')");

            // Rows 101 and 102 come back ordered by ID.
            DataTable dt = conn.Select("select ID, DESIGNATION from DIVISION where ID in (101, 102) order by ID");

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(101, (int)dt.Rows[0]["ID"]);
            // The column is found by its lowercase name "designation", because DataRow lookup by
            // name falls back to a case-insensitive match.
            Assert.Equal("6e A", dt.Rows[0]["designation"]);
            Assert.Equal("Terminale B", dt.Rows[1][1]);
            // lastSQL keeps the exact text of the last query run.
            Assert.Equal("select ID, DESIGNATION from DIVISION where ID in (101, 102) order by ID", conn.lastSQL);
            // With no transaction open, Select closes the connection once the table is filled.
            Assert.Equal(ConnectionState.Closed, conn.Connection.State);
        }

        [Fact]
        public void Select_NoRow_ReturnsAnEmptyTable_BadSqlThrowsFbException()
        {
            DataConnectionMIVENIX conn = _db.Connect();

            DataTable dt = conn.Select("select ID from DIVISION where ID = -1");

            // A query with no match still returns a table with its single ID column.
            Assert.Equal(0, dt.Rows.Count);
            Assert.Single(dt.Columns);
            // A bad column name raises FbException to the caller, and the next line shows the
            // connection is closed even after that failure.
            Assert.Throws<FbException>(() => conn.Select("select NO_SUCH_COLUMN from DIVISION"));
            Assert.Equal(ConnectionState.Closed, conn.Connection.State);
        }

        [Fact]
        public void Select_ColumnTypesAreThoseTheCodeCastsTo()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // Dates are written as MM-DD-YYYY literals. HEURE keeps only a time, on the 12-30-1899
            // base date.
            conn.Exec("insert into PASSAGE (ID, JOUR, HEURE, MONTANT, REFUS) values (9001, '03-14-2024', '12-30-1899 12:34:56', 3.45, 0)");
            conn.Exec("insert into PORTE_MONNAIE (ID, INDIVIDU, SERVICE, SOLDECLOTURER) values (9001, 1, 7, 2.5)");

            // The casts below throw InvalidCastException if the provider maps a column to another
            // CLR type. They fix the mapping: integer to int, date and time to DateTime, numeric
            // to decimal, float to float.
            DataRow p = conn.Select("select ID, JOUR, HEURE, MONTANT, REFUS from PASSAGE where ID = 9001").Rows[0];
            DataRow pm = conn.Select("select SOLDECLOTURER from PORTE_MONNAIE where ID = 9001").Rows[0];

            Assert.Equal(9001, (int)p["ID"]);
            Assert.Equal(new DateTime(2024, 3, 14), (DateTime)p["JOUR"]);
            // Only TimeOfDay is compared, since the date part is the 1899 base date.
            Assert.Equal(new TimeSpan(12, 34, 56), ((DateTime)p["HEURE"]).TimeOfDay);
            Assert.Equal(3.45m, (decimal)p["MONTANT"]);
            Assert.Equal(0, (int)p["REFUS"]);
            // 2.5 is exact in binary floating point, so equality holds.
            Assert.Equal(2.5f, (float)pm["SOLDECLOTURER"]);
        }

        [Fact]
        public void Select_AccesRows_AlsoCarryEnglishDayColumnsForDataTableFilters()
        {
            // CheckAcces filters the "a.*" rows with DayOfWeek.ToString() + "= 1"
            DataConnectionMIVENIX conn = _db.Connect();
            // Monday (LUNDI) is 1 and Tuesday (MARDI) is 0. The other day columns keep their
            // defaults.
            conn.Exec("insert into ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, LUNDI, MARDI) values (8001, 1, 1, 1, 1, 0)");

            DataTable dt = conn.Select("select a.* from ACCES a where a.ID = 8001");

            // DataTable.Select parses "Monday= 1" as an expression, so a column named Monday must
            // exist. A missing column would throw rather than return no rows.
            Assert.Single(dt.Select(DayOfWeek.Monday.ToString() + "= 1"));
            Assert.Empty(dt.Select(DayOfWeek.Tuesday.ToString() + "= 1"));
            // Sunday exists but does not hold 1, so the result is empty and no error is thrown.
            Assert.Empty(dt.Select(DayOfWeek.Sunday.ToString() + "= 1"));
        }

        // ---------- SelectValue / SelectInt / SelectString ----------

        [Fact]
        public void SelectValue_ReturnsTheFirstColumnOfTheFirstRow_NullForNoRowOrNull()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            conn.Exec("insert into REGIME (ID, DESIGNATION, ALARM_CREDITREPAS) values (201, 'Demi-pension', null)");
            conn.Exec("insert into REGIME (ID, DESIGNATION) values (202, 'Interne')");

            // With two columns and two rows, only the first column of the first row by ID is
            // returned: 'Demi-pension'.
            Assert.Equal("Demi-pension", conn.SelectValue("select DESIGNATION, ID from REGIME where ID in (201, 202) order by ID"));
            Assert.Null(conn.SelectValue("select DESIGNATION from REGIME where ID = -1"));
            // A database NULL comes back as C# null, not DBNull.
            Assert.Null(conn.SelectValue("select ALARM_CREDITREPAS from REGIME where ID = 201"));
            Assert.Equal(ConnectionState.Closed, conn.Connection.State);
        }

        [Fact]
        public void SelectInt_ConvertsTheBigintOfCount_ZeroForNoRowOrNull()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            conn.Exec("insert into SERVICE (ID, DESIGNATION, ACTIF) values (4, 'Réservation', 1)");

            // count(*) is a BIGINT, so the raw value is a long, and SelectInt converts it.
            Assert.IsType<long>(conn.SelectValue("select count(*) from SERVICE where ID = 4"));
            Assert.Equal(1, conn.SelectInt("select count(*) from SERVICE where ID = 4"));
            Assert.Equal(1, conn.SelectInt("select ACTIF from SERVICE where ID = 4"));
            Assert.Equal(0, conn.SelectInt("select ACTIF from SERVICE where ID = -1"));
            // A NULL result gives 0, the same as no row.
            Assert.Equal(0, conn.SelectInt("select null from rdb$database"));
        }

        [Fact]
        public void SelectString_ReturnsTheValueAsText_EmptyForNoRowOrNull()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            conn.Exec("insert into ETABLISSEMENT (ID, OGIL_LYCEE0_COLLEGE1) values (301, 1)");

            // The integer 1 comes back as the text "1".
            Assert.Equal("1", conn.SelectString("select OGIL_LYCEE0_COLLEGE1 from ETABLISSEMENT where ID = 301"));
            // Accented text round-trips unchanged.
            Assert.Equal("Lycée", conn.SelectString("select 'Lycée' from rdb$database"));
            Assert.Equal("", conn.SelectString("select OGIL_LYCEE0_COLLEGE1 from ETABLISSEMENT where ID = -1"));
            Assert.Equal("", conn.SelectString("select null from rdb$database"));
        }

        // ---------- Exec ----------

        [Fact]
        public void Exec_ReturnsTheNumberOfRowsChanged()
        {
            DataConnectionMIVENIX conn = _db.Connect();

            Assert.Equal(1, conn.Exec("insert into CONGE (DEBUT, FIN) values ('12-20-2024', '01-05-2025')"));
            Assert.Equal(1, conn.Exec("insert into CONGE (DEBUT, FIN) values ('04-12-2025', '04-27-2025')"));
            // FIN + 1 adds one day to a date. Both rows start on or after 12-20-2024, so 2 rows
            // change, and 01-05-2025 becomes 2025-01-06.
            Assert.Equal(2, conn.Exec("update CONGE set FIN = FIN + 1 where DEBUT >= '12-20-2024'"));
            Assert.Equal(new DateTime(2025, 1, 6), conn.SelectDateTime("select FIN from CONGE where DEBUT = '12-20-2024'"));
            // A delete that matches nothing returns 0, not an error.
            Assert.Equal(0, conn.Exec("delete from CONGE where DEBUT = '01-01-1990'"));
            Assert.Equal(2, conn.Exec("delete from CONGE where DEBUT >= '12-20-2024'"));
            // The failing statement throws FbException, and the next line shows the connection is
            // closed afterwards.
            Assert.Throws<FbException>(() => conn.Exec("insert into NO_SUCH_TABLE values (1)"));
            Assert.Equal(ConnectionState.Closed, conn.Connection.State);
        }

        // ---------- getID ----------

        [Fact]
        public void getID_TakesTheNextValueOfTheGeneratorNamedAfterTheTable()
        {
            DataConnectionMIVENIX conn = _db.Connect();

            // Draws from the generator named PRE_ENCAISSEMENT; each call advances it by one.
            long first = conn.getID("PRE_ENCAISSEMENT");
            long second = conn.getID("PRE_ENCAISSEMENT");

            Assert.True(first > 0);
            Assert.Equal(first + 1, second);
            // gen_id(…, 0) reads the generator without moving it. It equals second, so getID
            // really took that value.
            Assert.Equal(second, conn.SelectInt64("select gen_id(PRE_ENCAISSEMENT, 0) from rdb$database"));
        }

        [Fact]
        public void getID_WithoutGenerator_TakesMaxIdPlusOne()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // ZONE has no generator. The larger ID, 41, is inserted first, so the result cannot
            // depend on insert order.
            conn.Exec("insert into ZONE (ID, ATB_DELAY_SEC) values (41, 60)");
            conn.Exec("insert into ZONE (ID, ATB_DELAY_SEC) values (7, 60)");

            // max(ID) 41 + 1 = 42.
            Assert.Equal(42, conn.getID("ZONE"));
        }

        // ---------- transactions ----------

        [Fact]
        public void Transaction_RolledBack_UndoesItsChanges()
        {
            DataConnectionMIVENIX conn = _db.Connect();

            // StartTransaction keeps the connection open across the calls until Rollback or
            // Commit.
            conn.StartTransaction();
            conn.Exec("insert into PRESTATION (ID, DESIGNATION, SERVICE) values (501, 'Déjeuner', 1)");
            // Inside the transaction, the insert is visible to the same connection.
            Assert.Equal(1, conn.SelectInt("select count(*) from PRESTATION where ID = 501"));
            Assert.Equal(ConnectionState.Open, conn.Connection.State);
            conn.Rollback();

            // Rollback closes the connection, and the row is gone both here and from another
            // session.
            Assert.Equal(ConnectionState.Closed, conn.Connection.State);
            Assert.Equal(0, conn.SelectInt("select count(*) from PRESTATION where ID = 501"));
            Assert.Equal(0, countFromOtherConnection("select count(*) from PRESTATION where ID = 501"));
        }

        [Fact]
        public void Transaction_Committed_IsSeenByOtherConnections()
        {
            DataConnectionMIVENIX conn = _db.Connect();

            conn.StartTransaction();
            conn.Exec("insert into PRESTATION (ID, DESIGNATION, SERVICE) values (503, 'Goûter', 1)");
            // Before the commit, another session does not see the row.
            Assert.Equal(0, countFromOtherConnection("select count(*) from PRESTATION where ID = 503"));
            // After the commit, the connection is closed and other sessions see the row.
            conn.Commit_NoException();

            Assert.Equal(ConnectionState.Closed, conn.Connection.State);
            Assert.Equal(1, countFromOtherConnection("select count(*) from PRESTATION where ID = 503"));
        }

        // ---------- structure of the base ----------

        [Fact]
        public void tableExists_fieldExistsInTable_ReadTheSystemTablesWhateverTheCase()
        {
            DataConnectionMIVENIX conn = _db.Connect();

            Assert.True(conn.tableExists("PARAM_CHECKACCES"));
            // A lowercase table name is still found.
            Assert.True(conn.tableExists("passage"));
            Assert.False(conn.tableExists("NO_SUCH_TABLE"));
            // Field lookup also accepts lowercase table and field names.
            Assert.True(conn.fieldExistsInTable("passage", "aide"));
            Assert.True(conn.fieldExistsInTable("BADGE", "INACTIF"));
            Assert.False(conn.fieldExistsInTable("BADGE", "NUM_CRP"));
            // An unknown table gives false, not an error.
            Assert.False(conn.fieldExistsInTable("NO_SUCH_TABLE", "ID"));
        }
    }
}
