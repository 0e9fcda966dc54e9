/*
 * Checks two things against the real classes: how a read badge string is resolved to a Badge
 * through BadgeControl.getBadge and the BADGE table, and that the objects exchanged by panel and
 * server come back intact after Serialize then Deserialize. BadgeTable caches its detection flags,
 * and Badge.badgeParams holds the badge settings, in process-wide statics. So every database test
 * class saves badgeParams, clears the flags before each test and restores both afterwards. Both
 * database classes sit in the "Database" collection, which xUnit runs one test at a time rather
 * than in parallel. The wire tests need no database and only use a MemoryStream.
 */
using System;
using System.IO;
using System.Reflection;
using QUAMERA;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// Badge resolution (BadgeControl.getBadge, BadgeTable) against a fresh database.
    /// BadgeTable keeps what it detects in the database (BADGE.INACTIF, BADGE.NUM_CRP, PARAM_BADGES) in statics
    /// that are read once per process: each test starts and ends with them undefined (reflection, the class
    /// has no reset), and with Badge.badgeParams loaded from its database as the server does.
    /// </summary>
    [Collection("Database")]
    public class BadgeResolutionTests : IClassFixture<TestDatabase>, IDisposable
    {
        private readonly TestDatabase _db;
        /// <summary>
        /// The process-wide params in force before this test, put back by Dispose so that tests
        /// outside this class see the object they had.
        /// </summary>
        private readonly BadgeParams _savedParams;

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. The flags are
        /// cleared first so that the next getBadge call detects them against this fixture's
        /// database, then fresh params are loaded from it. The TestDatabase fixture itself is one
        /// instance shared by every test of the class, and the tests use distinct individual IDs
        /// and badge numbers.
        /// </summary>
        public BadgeResolutionTests(TestDatabase db)
        {
            _db = db;
            _savedParams = Badge.badgeParams;
            ResetBadgeTable();
            Badge.badgeParams = new BadgeParams();
            Badge.badgeParams.loadFromBase(_db.Connect());
        }

        /// <summary>
        /// Runs after each test, even a failed one, clearing whatever the test detected and
        /// dropping the params it may have changed, such as controler_modulo.
        /// </summary>
        public void Dispose()
        {
            ResetBadgeTable();
            Badge.badgeParams = _savedParams;
        }

        /// <summary>
        /// The two private statics are reached by reflection; if either is renamed, GetField
        /// returns null and this throws NullReferenceException, failing every constructor. Internal
        /// so that BadgeTableCryptedTests can call it too.
        /// </summary>
        internal static void ResetBadgeTable()
        {
            foreach (string name in new[] { "_tableIsCrypted", "_tableIsDecimal" })
            {
                typeof(BadgeTable).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, QUAMERABool.notDefined);
            }
            BadgeTable.inactifExists = QUAMERABool.notDefined;
        }

        /// <summary>
        /// Name of the individual matched by the clause BadgeControl builds for a badge number; the
        /// tests expect an empty string when no INDIVIDU row matches, as for the decoded number 42.
        /// </summary>
        private static string nomOfBadge(DataConnectionMIVENIX conn, int badgeNum)
        {
            return conn.SelectString("select NOM from INDIVIDU where " + BadgeControl.badgeWhereClause(badgeNum, false));
        }

        [Fact]
        public void ClientBadge_TableBADGEGivesTheIndividual_WhateverTheLeadingZerosOr0APrefix()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            conn.Exec("insert into INDIVIDU (ID, BADGE, NOM, PRENOM) values (10, 1234, 'DUPONT', 'Marie')");
            // BADGE_NUM holds the reading in clear; BADGE 1234 is the number the individual's
            // INDIVIDU row also carries.
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU) values (1234, '12AB34CD', 10)");

            // Each reading resolves to the same row: leading zeros and a leading 0A are ignored
            // for the lookup, yet BadgeLu keeps the string exactly as read.
            foreach (string lu in new[] { "12AB34CD", "0012AB34CD", "0A0012AB34CD" })
            {
                Badge b = BadgeControl.getBadge(lu, true, conn);

                Assert.Equal(1234, b.num);
                Assert.Equal(lu, b.BadgeLu);
                Assert.Equal(BadgeType.BadgeClient, b.Type);
                Assert.Equal(BadgeFonction.FB_PassageClient, b.Fonction);
                Assert.Equal(10, b.individuTableBadge);
                Assert.Equal("DUPONT", nomOfBadge(conn, b.num));
            }
            // The first getBadge call filled the detection statics from this schema: clear
            // columns, hexadecimal numbers and an INACTIF column present.
            Assert.Equal(QUAMERABool.boolfalse, BadgeTable.tableIsCrypted);
            Assert.Equal(QUAMERABool.boolfalse, BadgeTable.tableIsDecimal);
            Assert.Equal(QUAMERABool.booltrue, BadgeTable.inactifExists);

            // a typed badge number (isFullBadgeNum = false) does not go through the table
            Badge typed = BadgeControl.getBadge("1234", false, conn);
            // The number is taken from the typed text itself, so no individual from BADGE is
            // attached and individuTableBadge stays 0.
            Assert.Equal(1234, typed.num);
            Assert.Equal(0, typed.individuTableBadge);
        }

        [Fact]
        public void InactiveBadge_IsRefused_UnlessAnActiveRowHasTheSameNumber()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // Three rows: 3000 alone and inactive for its reading; 3001 inactive and 3002 active,
            // sharing one reading.
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU, INACTIF) values (3000, '99CC00DD', 30, 1)");
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU, INACTIF) values (3001, '88EE11FF', 31, 1)");
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU, INACTIF) values (3002, '88EE11FF', 32, 0)");

            AccesException e = Assert.Throws<AccesException>(() => BadgeControl.getBadge("99CC00DD", true, conn));
            Assert.Equal(codeAcces.Badge_Inactif, e.Code);
            // The shared reading resolves to the active row 3002 rather than being refused for the
            // inactive one.
            Assert.Equal(3002, BadgeControl.getBadge("88EE11FF", true, conn).num);
        }

        [Fact]
        public void TechnicalBadge_FromTableBADGE_FromTheIndividualsName_OrFromTheNumber()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // Type and function are stored as the integer values of the enums, with no individual
            // on the row.
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, TYPE_BADGE, FONCTION_BADGES_TECH) values (999902, '44DD55EE', "
                + (int)BadgeType.BadgeTechnique + ", " + (int)BadgeFonction.FB_ForcerRefus + ")");
            // The name has mixed case and a trailing space, and the mapping at 152 still gives
            // FB_ForcerRefus, as it does for the uppercase name at 153.
            conn.Exec("insert into INDIVIDU (ID, BADGE, NOM) values (20, 2000, 'Forcer refus ')");
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU) values (2000, '55AA66BB', 20)");

            // type and function stored in BADGE
            Badge table = BadgeControl.getBadge("44DD55EE", true, conn);
            Assert.Equal(BadgeType.BadgeTechnique, table.Type);
            Assert.Equal(BadgeFonction.FB_ForcerRefus, table.Fonction);

            // a client badge whose individual is named after a function (what CheckAcces.CheckIndividu does)
            Badge named = BadgeControl.getBadge("55AA66BB", true, conn);
            // Resolution keeps such a badge a client badge; its function comes only from
            // badgeTechniqueFromNomIndividu applied to the individual's name.
            Assert.Equal(BadgeType.BadgeClient, named.Type);
            Assert.Equal(20, named.individuTableBadge);
            Assert.Equal(BadgeFonction.FB_ForcerRefus, Badge.badgeTechniqueFromNomIndividu(nomOfBadge(conn, named.num)));
            Assert.Equal(BadgeFonction.FB_LaisserPasser, Badge.badgeTechniqueFromNomIndividu("LAISSER PASSER"));
            Assert.Equal(BadgeFonction.FB_PassageClient, Badge.badgeTechniqueFromNomIndividu("DUPONT Marie"));

            // not in BADGE: QUAMERA number 999902 (site 12345), and the standard "forcer refus" 314159
            Badge number = BadgeControl.getBadge("123459999020", true, conn);
            Assert.Equal(BadgeType.BadgeTechnique, number.Type);
            Assert.Equal(BadgeFonction.FB_ForcerRefus, number.Fonction);
            // The standard constant resolves with no BADGE row at all.
            Badge std = BadgeControl.getBadge(Badge.BADGE_forcerRefus_std, true, conn);
            Assert.Equal(BadgeType.BadgeTechnique, std.Type);
            Assert.Equal(BadgeFonction.FB_ForcerRefus, std.Fonction);
        }

        [Fact]
        public void UnknownBadge_DecodedWithoutIndividual_OrInvalid_NearMissFoundOnlyWithoutModulo()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU) values (5000, '77001234', 50)");

            // QUAMERA barcode (site 12345, number 42) not in BADGE: decoded, no individual behind it
            Badge decoded = BadgeControl.getBadge("1234500420", true, conn);
            // Number 42 comes from the digits between the site prefix and the last character.
            Assert.Equal(42, decoded.num);
            Assert.Equal(BadgeType.BadgeClient, decoded.Type);
            Assert.Equal(0, decoded.individuTableBadge);
            Assert.Equal("", nomOfBadge(conn, decoded.num));

            // neither in BADGE nor decodable
            AccesException e = Assert.Throws<AccesException>(() => BadgeControl.getBadge("ZZZZ9999", true, conn));
            // Badge_Invalide rather than Badge_Inconnu: the string matches no row and cannot be
            // decoded either.
            Assert.Equal(codeAcces.Badge_Invalide, e.Code);

            // last (check) character differs: found by BADGE_NUM like '%7700123_' unless the modulo is controlled
            Assert.Equal(5000, BadgeControl.getBadge("77001239", true, conn).num);
            // Changes only this test's params object, which Dispose drops.
            Badge.badgeParams.controler_modulo = true;
            // Once the check character must match, the same reading is refused.
            Assert.Throws<AccesException>(() => BadgeControl.getBadge("77001239", true, conn));
        }

        [Fact]
        public void DecimalVariants_TableFlagReadOnceFromPARAM_BADGES_AndSTIDDecimalReadTurnedIntoHex()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // Row 4321 holds a decimal reading, row 4322 a hexadecimal one starting with 0A.
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU) values (4321, '3735928559', 40)");
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU) values (4322, '0A12345678', 41)");
            // the schema's single PARAM_BADGES row
            conn.Exec("update PARAM_BADGES set TABLEBADGE_ISDECIMAL = 1");
            // The finally block puts the column back to null whatever the assertions do, since the
            // fixture database is shared with the other tests of this class.
            try
            {
                // With the decimal flag on, the twelve-character reading with two leading zeros
                // matches the ten-digit stored value.
                Badge dec = BadgeControl.getBadge("003735928559", true, conn);
                Assert.Equal(QUAMERABool.booltrue, BadgeTable.tableIsDecimal);
                Assert.Equal(4321, dec.num);
                Assert.Equal(40, dec.individuTableBadge);

                // detected once per process: a change is seen only once the statics are reset
                conn.Exec("update PARAM_BADGES set TABLEBADGE_ISDECIMAL = 0");
                // The flag is already cached as true, so the database change has no effect on this
                // call.
                BadgeControl.getBadge("003735928559", true, conn);
                Assert.Equal(QUAMERABool.booltrue, BadgeTable.tableIsDecimal);
                // Clearing the statics makes the next call read PARAM_BADGES again, which now
                // holds 0.
                ResetBadgeTable();
                BadgeControl.getBadge("003735928559", true, conn);
                Assert.Equal(QUAMERABool.boolfalse, BadgeTable.tableIsDecimal);

                // STID decimal reader: 43255092856 = 0x0A12345678
                Badge stid = BadgeControl.getBadge("43255092856", true, ModeleBadge.STIDDecimal, conn);
                // By now the table is flagged non-decimal. The STIDDecimal model converts the
                // decimal reading to hexadecimal before the lookup, and BadgeLu holds the
                // converted string rather than the digits that were read.
                Assert.Equal(4322, stid.num);
                Assert.Equal("0A12345678", stid.BadgeLu);
                Assert.Equal(41, stid.individuTableBadge);
            }
            finally
            {
                conn.Exec("update PARAM_BADGES set TABLEBADGE_ISDECIMAL = null");
            }
        }
    }

    /// <summary>
    /// Encrypted BADGE table (NUM_CRP, LU_CRP), in a fresh database of its own since the columns are added here.
    /// </summary>
    [Collection("Database")]
    public class BadgeTableCryptedTests : IClassFixture<TestDatabase>, IDisposable
    {
        private readonly TestDatabase _db;
        private readonly BadgeParams _savedParams;

        /// <summary>
        /// Unlike BadgeResolutionTests, the constructor loads no params: the test loads them after
        /// adding the encrypted columns, so they are read from the altered schema.
        /// </summary>
        public BadgeTableCryptedTests(TestDatabase db)
        {
            _db = db;
            _savedParams = Badge.badgeParams;
            BadgeResolutionTests.ResetBadgeTable();
        }

        public void Dispose()
        {
            BadgeResolutionTests.ResetBadgeTable();
            Badge.badgeParams = _savedParams;
        }

        [Fact]
        public void CryptedTable_IsDetected_ReadBadgeMatchedOnLU_CRP_NumberDecryptedFromNUM_CRP()
        {
            DataConnectionMIVENIX conn = _db.Connect();
            // The ALTER applies to this class's own fixture database, which keeps the added
            // columns away from BadgeResolutionTests.
            conn.Exec("alter table BADGE add NUM_CRP varchar(50), add LU_CRP varchar(50)");
            Badge.badgeParams = new BadgeParams();
            Badge.badgeParams.loadFromBase(conn);
            // Only the encrypted columns are filled: BADGE and BADGE_NUM stay null, and the values
            // are those CryptageTableBadge.crypt returns, quoted for SQL.
            conn.Exec("insert into BADGE (INDIVIDU, NUM_CRP, LU_CRP) values (10, "
                + QUAMERAFirebird.quotedStr(CryptageTableBadge.crypt("1234")) + ", "
                + QUAMERAFirebird.quotedStr(CryptageTableBadge.crypt("12AB34CD")) + ")");
            // a clear BADGE_NUM is not looked at in an encrypted table
            conn.Exec("insert into BADGE (BADGE, BADGE_NUM, INDIVIDU) values (5678, '77EE88FF', 11)");

            // Leading zeros are still ignored when matching the encrypted reading, and the number
            // 1234 is obtained by decrypting NUM_CRP.
            foreach (string lu in new[] { "12AB34CD", "0012AB34CD" })
            {
                Badge b = BadgeControl.getBadge(lu, true, conn);

                Assert.Equal(1234, b.num);
                Assert.Equal(lu, b.BadgeLu);
                Assert.Equal(10, b.individuTableBadge);
            }
            Assert.Equal(QUAMERABool.booltrue, BadgeTable.tableIsCrypted);
            // Once tableIsCrypted is true, the row with a clear BADGE_NUM is not found, so its
            // reading is refused.
            Assert.Throws<AccesException>(() => BadgeControl.getBadge("77EE88FF", true, conn));
        }
    }

    /// <summary>
    /// What the panel and the server write to each other: Serialize, then Deserialize into a new object.
    /// </summary>
    public class WireRoundTripTests
    {
        /// <summary>
        /// Serializes into memory, rewinds, then reads into the caller's fresh instance. The
        /// Position check fails if the reader stops before the end of what the writer wrote, as
        /// when a field is written but not read. Returns the received object typed as T for the
        /// assertions.
        /// </summary>
        private static T roundTrip<T>(SerializableQUAMERA sent, T received) where T : SerializableQUAMERA
        {
            MemoryStream ms = new MemoryStream();
            sent.Serialize(ms);
            ms.Position = 0;
            received.Deserialize(ms);
            Assert.Equal(ms.Length, ms.Position);
            return received;
        }

        [Fact]
        public void SendCheckAccesInfo_BadgeReaderUserFlagsAndComplementSurvive()
        {
            // The strings hold ';', '=' and a backslash, so separator characters are shown to
            // survive.
            SendCheckAccesInfo sent = new SendCheckAccesInfo("0012AB34CD", 7);
            sent.userId = 55;
            sent.forceAccessAllowed = true;
            sent.badgeOubliPass = "pa;ss=\\1";
            sent.NPhotos = 2;
            sent.serialCommandNum = 9;
            // Sent as false, then read back below through isBadgeNumClient, which comes back true.
            sent.isFullBadgeNum = false;
            sent.ticketBadge = true;
            sent.prestation = 12;
            sent.isKorrigoEnrol = true;

            SendCheckAccesInfo got = roundTrip(sent, new SendCheckAccesInfo());

            Assert.Equal(CheckAccesInfos._versionClassCheckAcces, got.getVersionSerialisation());
            Assert.Equal("0012AB34CD", got.badge);
            Assert.Equal(7, got.readerId);
            Assert.Equal(55, got.userId);
            Assert.False(got.isManuel);
            Assert.True(got.forceAccessAllowed);
            Assert.Equal("pa;ss=\\1", got.badgeOubliPass);
            Assert.Equal(2, got.NPhotos);
            Assert.Equal(9, got.serialCommandNum);
            Assert.True(got.isBadgeNumClient);
            Assert.True(got.ticketBadge);
            Assert.Equal(12, got.prestation);
            Assert.True(got.isKorrigoEnrol);

            // manual passage by user id, the other flags at their defaults
            SendCheckAccesInfo manual = roundTrip(new SendCheckAccesInfo(56, 8, true), new SendCheckAccesInfo());
            // The constructor taking userId, readerId and true builds a manual passage with an
            // empty badge; isFullBadgeNum comes back true and badgeOubliPass as an empty string,
            // not null.
            Assert.Equal("", manual.badge);
            Assert.Equal(56, manual.userId);
            Assert.Equal(8, manual.readerId);
            Assert.True(manual.isManuel);
            Assert.False(manual.forceAccessAllowed);
            Assert.True(manual.isFullBadgeNum);
            Assert.False(manual.ticketBadge);
            Assert.False(manual.isKorrigoEnrol);
            Assert.Equal("", manual.badgeOubliPass);
        }

        [Fact]
        public void CheckAccesInfos_CodeIndividualBadgeMessageAmountsAndDatesSurvive_AlsoAtAnOlderVersion()
        {
            // Built from a request, then nearly every field is set to a non-default value, so a
            // field dropped by either side shows up as a default.
            CheckAccesInfos sent = new CheckAccesInfos(new SendCheckAccesInfo("0012AB34CD", 7));
            sent.codeRetour = codeAcces.Deja_Passe;
            IndivInfoBase indiv = new IndivInfoBase(10, "DUPONT Marie", "1234");
            indiv.divisionDes = "6e A";
            indiv.IsEleve = true;
            indiv.message = "Allergie arachide";
            indiv.photoDate = new DateTime(2024, 3, 1, 8, 0, 0);
            indiv.addBadgeLu("0012AB34CD");
            sent.individu = indiv;
            // BadgeLu is the raw reading and num the resolved number, as getBadge produces them.
            sent.badge = new Badge("0012AB34CD", 1234, BadgeFonction.FB_PassageClient, BadgeType.BadgeClient);
            sent.message = "Déjà passé à 12:05";
            sent.displaySolde = true;
            sent.soldeService = 12.5m;
            sent.creditRepas = 3;
            sent.alarmCreditRepas = true;
            sent.finDroits = new DateTime(2025, 6, 30);
            sent.forceAccessAllowed = true;
            sent.countPassageOnReader = 5;
            sent.countPassageOnService = 40;
            sent.service = Service.C_Reservation;
            sent.dateRepasResa = new DateTime(2024, 3, 14, 12, 0, 0);
            sent.dateheureServeur = new DateTime(2024, 3, 14, 11, 58, 30);
            sent.montantPassage = 3.45m;
            sent.montantRepas = 4.1m;
            // Carries separators, like badgeOubliPass in the previous test.
            sent.codeBarre = "CB;1=2";
            sent.boissonAdd = true;

            CheckAccesInfos got = roundTrip(sent, new CheckAccesInfos());

            Assert.Equal(CheckAccesInfos._versionClassCheckAcces, got.getVersionSerialisation());
            Assert.Equal(codeAcces.Deja_Passe, got.codeRetour);
            Assert.Equal("Déjà passé à 12:05", got.message);
            Assert.True(got.displaySolde);
            Assert.Equal(12.5m, got.soldeService);
            Assert.Equal(3, got.creditRepas);
            Assert.True(got.alarmCreditRepas);
            Assert.Equal(new DateTime(2025, 6, 30), got.finDroits);
            Assert.True(got.forceAccessAllowed);
            Assert.Equal(5, got.countPassageOnReader);
            Assert.Equal(40, got.countPassageOnService);
            Assert.Equal(Service.C_Reservation, got.service);
            Assert.Equal(new DateTime(2024, 3, 14, 12, 0, 0), got.dateRepasResa);
            Assert.Equal(new DateTime(2024, 3, 14, 11, 58, 30), got.dateheureServeur);
            Assert.Equal(3.45m, got.montantPassage);
            Assert.Equal(4.1m, got.montantRepas);
            Assert.Equal("CB;1=2", got.codeBarre);
            Assert.True(got.boissonAdd);
            Assert.Equal(10, got.individu.ID);
            Assert.Equal("DUPONT Marie", got.individu.NomPrenom);
            Assert.Equal("1234", got.individu.Badge);
            Assert.Equal("6e A", got.individu.divisionDes);
            Assert.True(got.individu.IsEleve);
            Assert.Equal("Allergie arachide", got.individu.message);
            Assert.Equal(new DateTime(2024, 3, 1, 8, 0, 0), got.individu.photoDate);
            Assert.Equal(new object[] { "0012AB34CD" }, got.individu.badgeLuList.ToArray());
            Assert.Equal(1234, got.badge.num);
            Assert.Equal("0012AB34CD", got.badge.BadgeLu);
            Assert.Equal(BadgeType.BadgeClient, got.badge.Type);
            Assert.Equal(BadgeFonction.FB_PassageClient, got.badge.Fonction);
            // For a client badge the display text is the individual's name.
            Assert.Equal("DUPONT Marie", got.GetBadgeTypeDisplay_Or_Nomprenom(false));

            // refusal without individual, answered at the version of an older panel (ManageClientBase does so)
            CheckAccesInfos refus = new CheckAccesInfos();
            refus.codeRetour = codeAcces.Badge_Inconnu;
            refus.service = Service.C_Acces;
            refus.alarmCreditRepas = true;
            // Serialize then writes the layout of version 3, and the receiving object reports that
            // version. alarmCreditRepas, set true above, comes back false, so it is not carried at
            // this version.
            refus.setVersionSerialisation(3);
            CheckAccesInfos old = roundTrip(refus, new CheckAccesInfos());
            Assert.Equal(3, old.getVersionSerialisation());
            Assert.Equal(codeAcces.Badge_Inconnu, old.codeRetour);
            // A null individu and badge on the sending side come back null, not as empty objects.
            Assert.Null(old.individu);
            Assert.Null(old.badge);
            Assert.Equal(Service.C_Acces, old.service);
            Assert.False(old.alarmCreditRepas);
            Assert.Equal(refus.finDroits, old.finDroits);
            Assert.False(old.creditRepasExists());
        }

        [Fact]
        public void ListIndividuInfo_EntriesAndTheirComplementBadgesLuSurvive()
        {
            ListIndividuInfo sent = new ListIndividuInfo();
            // Stored as ticks and compared as a long.
            sent.lastListIndividuMAJ_Ticks = new DateTime(2024, 3, 14, 6, 0, 0).Ticks;
            IndivInfoBase marie = new IndivInfoBase(10, "DUPONT Marie", "1234");
            marie.divisionDes = "6e A";
            marie.IsEleve = true;
            marie.message = "Allergie arachide";
            marie.photoDate = new DateTime(2024, 3, 1, 8, 0, 0);
            // Two readings for Marie, used by findIndividuBybadgeLu and carried with the entry.
            marie.addBadgeLu("0012AB34CD");
            marie.addBadgeLu("0A0012AB34CD");
            IndivInfoBase paul = new IndivInfoBase(11, "MARTIN Paul", "1300");
            paul.divisionDes = "Terminale B";
            paul.isForfait = true;
            // Zoé has an empty badge and no optional field, the minimal entry.
            IndivInfoBase zoe = new IndivInfoBase(12, "LEGRAND Zoé", "");
            sent.add(marie);
            sent.add(paul);
            sent.add(zoe);

            ListIndividuInfo got = roundTrip(sent, new ListIndividuInfo());

            Assert.Equal(3, got.count);
            Assert.Equal(sent.lastListIndividuMAJ_Ticks, got.lastListIndividuMAJ_Ticks);

            IndivInfoBase m = got.getIndividu(10);
            Assert.Equal("DUPONT Marie", m.NomPrenom);
            Assert.Equal("1234", m.Badge);
            Assert.Equal("6e A", m.divisionDes);
            Assert.True(m.IsEleve);
            Assert.False(m.isForfait);
            Assert.Equal("Allergie arachide", m.message);
            // havePhoto is true for Marie, who has a photoDate, and false for Paul, who has none.
            Assert.True(m.havePhoto());
            Assert.Equal(new DateTime(2024, 3, 1, 8, 0, 0), m.photoDate);
            Assert.Equal(new object[] { "0012AB34CD", "0A0012AB34CD" }, m.badgeLuList.ToArray());
            Assert.Equal(marie.complement, m.complement);
            // Assert.Same: each lookup returns the very object held in the list.
            Assert.Same(m, got.findIndividuBybadgeLu("0A0012AB34CD"));
            Assert.Same(m, got.findIndividu("1234"));

            IndivInfoBase p = got.findIndividu("1300");
            Assert.Equal(11, p.ID);
            Assert.True(p.isForfait);
            Assert.False(p.havePhoto());
            Assert.Empty(p.badgeLuList);
            Assert.Equal("", p.complement);

            Assert.Equal("LEGRAND Zoé", got.getIndividu(12).NomPrenom);
            Assert.Equal("", got.getIndividu(12).Badge);
            // A lowercase search finds MARTIN Paul, and DUPONT Marie is not returned although her
            // first name holds the same letters.
            Assert.Same(p, Assert.Single(got.findIndividus("mar")));
            Assert.Equal(3, got.getDivisionsDesignationList().Count);
        }
    }
}
