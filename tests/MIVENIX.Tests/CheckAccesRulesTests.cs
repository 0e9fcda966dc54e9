/*
 * Runs the access checks of CheckAccesModule against a real database and asserts on both the
 * returned CheckAccesInfos and the PASSAGE rows the module writes. Each test builds a Site, whose
 * constructor fills a TestDatabase with a baseline setup. The test then adds regimes, individuals,
 * wallets and ACCES rows through SQL-writing helpers and sends badges to readers with Check. The
 * module is created on the first Check, after that setup, and the same instance serves the rest of
 * the test. Quarter bounds are computed from today, so the day the tests run always falls in
 * quarter 2.
 */
using System;
using System.Data;
using System.Reflection;
using QUAMERA;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// The access-check rules of 002 (CheckAccesModule / CheckAcces) run as the server runs them on CHECK_ACCES:
    /// <c>checkAcces(SendCheckAccesInfo)</c> on a module built on DataConnectionMIVENIXAndPhoto, against a fresh
    /// database filled by each test. Current quarter: 2; readers: 1 self (restaurant), 3 gate (access), 4 reservation.
    /// </summary>
    [Collection("Database")]
    public class CheckAccesRulesTests
    {
        /// <summary>
        /// These match the LECTEUR rows the Site constructor inserts. Self is on service 1. Porte
        /// is the Portail reader on service 3, with ENTREE 1 and a 60-second ANTI_PASS_BACK_SEC.
        /// BorneResa is on service 4 with PRESTATION_RESA 10.
        /// </summary>
        private const int Self = 1, Porte = 3, BorneResa = 4;
        /// <summary>
        /// These are the PRESTATION ids. They are also used as VALEUR in the prestation-level
        /// (regroupement 1) ACCES rows 100 and 300.
        /// </summary>
        private const int Dejeuner = 10, Entree = 30;

        /// <summary>a database with one site, the services, a lunch open all day, prestations Dejeuner (restaurant,
        /// ticket 3.50 in quarter 2, prepaid) and Entree (access) open every day to regime 1</summary>
        private sealed class Site : IDisposable
        {
            /// <summary>
            /// A new TestDatabase is created per Site, so rows inserted by one test are not seen by
            /// another.
            /// </summary>
            public readonly TestDatabase Db = new TestDatabase();
            /// <summary>
            /// This connection is used by the helpers to insert setup rows and to read results
            /// back. The module gets its own connection from Db.ConnectWithPhoto.
            /// </summary>
            public readonly DataConnectionMIVENIX Conn;
            /// <summary>
            /// These stay null until Module is first read. Dispose checks _moduleConn for null, so
            /// a Site whose module was never built skips the photo disconnect.
            /// </summary>
            private DataConnectionMIVENIXAndPhoto _moduleConn;
            private CheckAccesModule _module;

            public Site()
            {
                Conn = Db.Connect();
                DateTime today = DateTime.Today;
                // Quarter 2 runs from today-30 to today+60. Quarter 1 ends the day before
                // (today-31), and quarter 3 starts the day after (today+61), so the four quarters
                // are contiguous. The finance test expects exactly these bounds: FINT2, today+60,
                // as the end of rights of a paid forfait, and DEBUTT2, today-30, for an unpaid
                // one.
                Exec("update PARAMETRES_GENERAUX set ANNEECOURANTE = " + today.Year + ", TRIMESTRECOURANT = 2, "
                    + "DEBUTT1 = " + jour(today.AddDays(-120)) + ", FINT1 = " + jour(today.AddDays(-31))
                    + ", DEBUTT2 = " + jour(today.AddDays(-30)) + ", FINT2 = " + jour(today.AddDays(60))
                    + ", DEBUTT3 = " + jour(today.AddDays(61)) + ", FINT3 = " + jour(today.AddDays(150))
                    + ", DEBUTT4 = " + jour(today.AddDays(151)) + ", FINT4 = " + jour(today.AddDays(240)));
                // 12345 is the site number. Individu puts it in front of every badge it builds.
                Exec("insert into SITES (ID) values (12345)");
                Exec("insert into SERVICE (ID, DESIGNATION, ACTIF) values (1, 'Restauration', 1)");
                Exec("insert into SERVICE (ID, DESIGNATION, ACTIF) values (3, 'Accès', 1)");
                // The reservation service starts inactive. Only the reservation test switches
                // ACTIF to 1.
                Exec("insert into SERVICE (ID, DESIGNATION, ACTIF) values (4, 'Réservation', 0)");
                // The times are stored as date-times on the 12-30-1899 base day and cover 00:00:00
                // to 23:59:59. Whatever the hour of the run falls in meal 2, which is why passages
                // carry IDREPAS 2.
                Exec("insert into REPAS (ID, DESIGNATION, HEURE_DEBUT, HEURE_FIN) values (2, 'Déjeuner', '12-30-1899 00:00:00', '12-30-1899 23:59:59')");
                Exec("insert into LECTEUR (ID, DESIGNATION, SERVICE) values (1, 'Self', 1)");
                Exec("insert into LECTEUR (ID, DESIGNATION, SERVICE, ENTREE, ANTI_PASS_BACK_SEC) values (3, 'Portail', 3, 1, 60)");
                // PRESTATION_RESA 10 ties the kiosk reader to the Dejeuner prestation.
                Exec("insert into LECTEUR (ID, DESIGNATION, SERVICE, PRESTATION_RESA) values (4, 'Borne résa', 4, 10)");
                Exec("insert into DIVISION (ID, DESIGNATION) values (1, '2nde A')");
                Exec("insert into PRESTATION (ID, DESIGNATION, SERVICE) values (10, 'Déjeuner', 1)");
                Exec("insert into PRESTATION (ID, DESIGNATION, SERVICE) values (30, 'Entrée', 3)");
                // These prestation-level rules, typed 2 (allowed), make both prestations available
                // on all seven days. Tests refer to their ids 100 and 300 when adding HEURE_ACCES
                // rows.
                Acces(100, Dejeuner, 1, Dejeuner, 2);
                Acces(300, Entree, 1, Entree, 2);
                // Regime 1 is the default regime of Individu. Through Regime it gets tariffs 1001
                // and 3001 and the allowed rules 110 and 310.
                Regime(1, "Externe");
            }

            public CheckAccesModule Module
            {
                // The ?? builds the module only once. It takes a photo-enabled connection,
                // distinct from Conn, and the same module answers every later Check and direct
                // checkAcces call of the test.
                get { return _module ?? (_module = new CheckAccesModule(_moduleConn = Db.ConnectWithPhoto())); }
            }

            public void Exec(string sql)
            {
                Conn.Exec(sql);
            }

            /// <summary>a regime with its tariffs (ticket 3.50 or forfait 90 in quarter 2), allowed every day on both prestations</summary>
            public void Regime(int id, string des, string cols = "", string vals = "", int forfaitTicket = 2, bool allowed = true)
            {
                // When given, cols and vals each start with their own comma, for example ",
                // NPASSAGERESTO" and ", 1". They are appended after DESIGNATION and after the
                // quoted designation respectively.
                Exec("insert into REGIME (ID, DESIGNATION" + cols + ") values (" + id + ", '" + des + "'" + vals + ")");
                // Only the quarter 2 amount depends on forfaitTicket: 1 gives 90 and any other
                // value gives 3.50. Quarters 1, 3 and 4 are fixed at 1.00, 4.00 and 5.00.
                decimal t2 = forfaitTicket == 1 ? 90m : 3.50m;
                // The Dejeuner tariff gets id 1000+id, so regime 1 gives 1001, the row the
                // reservation test updates. The tariff is for the current year and has PREPAIEMENT
                // 1.
                Exec("insert into TARIF (ID, PRESTATION, REGIME, ANNEE, TARIF1, TARIF2, TARIF3, TARIF4, FORFAIT_TICKET, PREPAIEMENT) values ("
                    + (1000 + id) + ", 10, " + id + ", " + DateTime.Today.Year + ", 1.00, " + QUAMERAFirebird.ToSqlDecimal(t2) + ", 4.00, 5.00, " + forfaitTicket + ", 1)");
                // The Entree tariff gets id 3000+id, with FORFAIT_TICKET 0 and no amounts, so gate
                // passages are not priced.
                Exec("insert into TARIF (ID, PRESTATION, REGIME, ANNEE, FORFAIT_TICKET) values (" + (3000 + id) + ", 30, " + id + ", " + DateTime.Today.Year + ", 0)");
                // With allowed false the regime has no regime-level rule, so its individuals are
                // refused with Pas_acces unless another rule grants access.
                if (allowed)
                {
                    // For regimes 1 to 3 the rule ids are 110–130 and 310–330, clear of the
                    // baseline 100 and 300. Tests that insert their own ids 120 and 130 create
                    // those regimes with allowed: false, which keeps these inserts from reusing
                    // the same ids.
                    Acces(100 + id * 10, Dejeuner, 3, id, 2);
                    Acces(300 + id * 10, Entree, 3, id, 2);
                }
            }

            /// <summary>an ACCES row on every day (regroupement 1 prestation, 2 division, 3 regime, 4 group, 5 individual;
            /// type 2 allowed, 3 forbidden or restricted), more columns in cols/vals</summary>
            public void Acces(int id, int prestation, int regroupement, int valeur, int typeAcces, string cols = "", string vals = "")
            {
                // All seven day columns are set to 1. A test closes one day by updating that
                // column to 0 afterwards.
                Exec("insert into ACCES (ID, PRESTATION, REGROUPEMENT, VALEUR, TYPE_ACCES, LUNDI, MARDI, MERCREDI, JEUDI, VENDREDI, SAMEDI, DIMANCHE" + cols + ") values ("
                    + id + ", " + prestation + ", " + regroupement + ", " + valeur + ", " + typeAcces + ", 1, 1, 1, 1, 1, 1, 1" + vals + ")");
            }

            /// <summary>individual id with badge number id, its ticket wallet of the quarter holding paye</summary>
            public string Individu(int id, int regime = 1, decimal paye = 20m, string cols = "", string vals = "")
            {
                // BADGE equals the id, STATUT is 1 and DIVISION is 1 ('2nde A'). Extra columns
                // such as GROUPE or BADGE_OUBLI_PASS come in through cols and vals.
                Exec("insert into INDIVIDU (ID, BADGE, NOM, PRENOM, STATUT, REGIME, DIVISION" + cols + ") values ("
                    + id + ", " + id + ", 'NOM" + id + "', 'Prénom', 1, " + regime + ", 1" + vals + ")");
                // The ticket wallet of sub-service 2 is the wallet passages are expected to link
                // to in the default case.
                Wallet(id, 2, paye);
                // The badge is the site number followed by the id padded to four digits, then
                // passed through Badge.AddModuloQUAMERA. For example, id 101 gives "123450101"
                // before the modulo step.
                return Badge.AddModuloQUAMERA("12345" + id.ToString("D4"));
            }

            public long Wallet(int individu, int sousService, decimal paye)
            {
                // The id comes from getID rather than a literal. An individual can then hold
                // several wallets, as the finance test does with a sub-service 1 forfait wallet
                // next to the ticket wallet.
                long id = Conn.getID("PORTE_MONNAIE");
                Exec("insert into PORTE_MONNAIE (ID, INDIVIDU, SERVICE, SOUS_SERVICE, TRIMESTRE, ANNEE, PREPAIEMENT, RESPECT_REGIME, PAYE) values ("
                    + id + ", " + individu + ", 1, " + sousService + ", 2, " + DateTime.Today.Year + ", 1, 1, " + QUAMERAFirebird.ToSqlDecimal(paye) + ")");
                return id;
            }

            /// <summary>
            /// The badge goes through Module, so the first Check of a test is what creates the
            /// module.
            /// </summary>
            public CheckAccesInfos Check(string badge, int reader)
            {
                return Module.checkAcces(new SendCheckAccesInfo(badge, reader));
            }

            /// <summary>the passages of an individual, oldest first</summary>
            public DataRowCollection Passages(int individu)
            {
                // Tests index the rows by position ([0], [1]…) to follow successive attempts of
                // one individual.
                return Conn.Select("select * from PASSAGE where INDIVIDU = " + individu + " order by ID").Rows;
            }

            public void Dispose()
            {
                // The photo connection is only closed when the module was built and actually holds
                // one. The database is disposed in both cases.
                if (_moduleConn != null && _moduleConn.getDataConnectionPhoto() != null)
                {
                    _moduleConn.getDataConnectionPhoto().Disconnect();
                }
                Db.Dispose();
            }
        }

        private static string jour(DateTime d)
        {
            // This renders a date as a day literal for SQL through QUAMERAFirebird.ToSQLJour.
            return QUAMERAFirebird.ToSQLJour(d);
        }

        /// <summary>a one-hour window of the day that does not hold the current time</summary>
        private static string[] otherHours()
        {
            // Before noon the window is 22:00–23:00, from noon on it is 01:00–02:00. A run at
            // 09:15 gets 22–23 and one at 22:30 gets 01–02, so the current hour is never inside
            // the window.
            return DateTime.Now.Hour < 12
                ? new[] { "'12-30-1899 22:00:00'", "'12-30-1899 23:00:00'" }
                : new[] { "'12-30-1899 01:00:00'", "'12-30-1899 02:00:00'" };
        }

        private static string technicalBadge(int function)
        {
            // The badge is the fixed prefix followed by one function digit. Tests use 2 (force the
            // last refusal), 3 (toggle the access control) and 4 (toggle the debit control).
            return Badge.AddModuloQUAMERA("0000099999" + function);
        }

        private static void assertPassage(DataRow p, codeAcces code, decimal montant)
        {
            // REFUS holds the codeAcces of the attempt as an int, including Passage_Autorise.
            // MONTANT is the amount charged.
            Assert.Equal((int)code, (int)p["REFUS"]);
            Assert.Equal(montant, (decimal)p["MONTANT"]);
        }

        [Fact]
        public void AllowedPassage_WritesThePassageWithTheTariffOfTheCurrentQuarter()
        {
            using (Site s = new Site())
            {
                // The individual has the default regime 1 and a 20 ticket wallet.
                string badge = s.Individu(101);

                CheckAccesInfos r = s.Check(badge, Self);

                Assert.Equal(codeAcces.Passage_Autorise, r.codeRetour);
                Assert.Equal(Service.C_Restauration, r.service);
                Assert.Equal("Déjeuner", r.prestationDes);
                // 3.50 is TARIF2, the tariff of current quarter 2 set by Regime; quarters 1, 3 and
                // 4 would give 1.00, 4.00 or 5.00.
                Assert.Equal(3.50m, r.montantPassage);
                // the counters shown at the self are those of the restaurant, not of the gate
                Assert.Equal(1, r.countPassageOnReader);
                Assert.Equal(1, r.countPassageOnService);
                DataRow p = s.Passages(101)[0];
                assertPassage(p, codeAcces.Passage_Autorise, 3.50m);
                Assert.Equal(Dejeuner, (int)p["PRESTATION"]);
                Assert.Equal(Self, (int)p["LECTEUR"]);
                Assert.Equal(1, (int)p["SERVICE"]);
                Assert.Equal(2, (int)p["IDREPAS"]);
                Assert.Equal(101, (int)p["BADGE"]);
                Assert.Equal(DateTime.Today, (DateTime)p["JOUR"]);
                // The passage links to the sub-service 2 wallet that Individu created.
                Assert.Equal(s.Conn.SelectInt("select ID from PORTE_MONNAIE where INDIVIDU = 101 and SOUS_SERVICE = 2"), (int)p["PORTE_MONNAIE"]);
            }
        }

        [Fact]
        public void UnknownOrInvalidBadge_IsRefusedWithoutPassage()
        {
            using (Site s = new Site())
            {
                s.Individu(101);

                // Id 999 was never inserted, while the second badge does not start with the site
                // number 12345.
                Assert.Equal(codeAcces.Badge_Inconnu, s.Check(Badge.AddModuloQUAMERA("123450999"), Self).codeRetour);
                Assert.Equal(codeAcces.Badge_Invalide, s.Check(Badge.AddModuloQUAMERA("543210101"), Self).codeRetour);
                // Badge-level refusals write no PASSAGE row. The rule refusals in later tests each
                // write one with MONTANT 0.
                Assert.Equal(0, s.Conn.SelectInt("select count(*) from PASSAGE"));
            }
        }

        [Fact]
        public void SuspendedIndividual_IsRefused_UnlessTheSuspensionIsLiftedForHim()
        {
            using (Site s = new Site())
            {
                string suspended = s.Individu(101);
                string lifted = s.Individu(102);
                // This is an individual-level (regroupement 5) suspension of 101 on service 1,
                // with no DEBUT or FIN.
                s.Exec("insert into SUSPENSION (ID, REGROUPEMENT, VALEUR, SERVICE) values (1, 5, 101, 1)");
                // This regime-level suspension covers every regime 1 individual from yesterday to
                // tomorrow. The SUSPENSION_INACTIF row below exempts 102 from it, which is why 102
                // is allowed.
                s.Exec("insert into SUSPENSION (ID, REGROUPEMENT, VALEUR, SERVICE, DEBUT, FIN) values (2, 3, 1, 6, "
                    + jour(DateTime.Today.AddDays(-1)) + ", " + jour(DateTime.Today.AddDays(1)) + ")");
                s.Exec("insert into SUSPENSION_INACTIF (SUSPENSION, INDIVIDU) values (2, 102)");

                Assert.Equal(codeAcces.Individu_Suspendu, s.Check(suspended, Self).codeRetour);
                assertPassage(s.Passages(101)[0], codeAcces.Individu_Suspendu, 0m);
                Assert.Equal(codeAcces.Passage_Autorise, s.Check(lifted, Self).codeRetour);
            }
        }

        [Fact]
        public void AccesRules_RefuseRegimeWithoutRule_ForbiddenGroup_OtherReaderDivision_Calendar()
        {
            using (Site s = new Site())
            {
                // This enables group rules, without which the group rule 900 is not expected to
                // refuse.
                s.Exec("update PARAMETRES_GENERAUX set ACCESS_ON_GROUPE = 1");
                s.Regime(2, "Sans accès", allowed: false);
                string noRule = s.Individu(101, 2);
                string group = s.Individu(102, 1, 20m, ", GROUPE", ", 7");
                // A group-level rule (regroupement 4) for group 7 with type 3 forbids Dejeuner.
                // 102 is regime 1, which has an allowed rule, yet the group rule gives the
                // refusal.
                s.Acces(900, Dejeuner, 4, 7, 3);
                s.Exec("insert into DIVISION (ID, DESIGNATION) values (2, 'Term B')");
                string division = s.Individu(103);
                s.Exec("update INDIVIDU set DIVISION = 2 where ID = 103");
                s.Acces(901, Dejeuner, 2, 2, 2);
                // Rule 901 for division 2 is bound through ACCES_LECTEURS to reader 99 instead of
                // Self. This is what gives Mauvais_Lecteur at Self.
                s.Exec("insert into ACCES_LECTEURS (ACCES, LECTEUR) values (901, 99)");
                string calendar = s.Individu(104);
                // A NOACCES entry for 104 on today's date refuses him even though regime 1 allows
                // him.
                s.Exec("insert into CALENDRIER_ACCES (INDIVIDU, JOUR, NOACCES) values (104, current_date, 1)");

                Assert.Equal(codeAcces.Pas_acces, s.Check(noRule, Self).codeRetour);
                Assert.Equal(codeAcces.Acces_interdit_groupe, s.Check(group, Self).codeRetour);
                Assert.Equal(codeAcces.Mauvais_Lecteur, s.Check(division, Self).codeRetour);
                Assert.Equal(codeAcces.CalendrierNoAcces, s.Check(calendar, Self).codeRetour);
                assertPassage(s.Passages(101)[0], codeAcces.Pas_acces, 0m);
                assertPassage(s.Passages(102)[0], codeAcces.Acces_interdit_groupe, 0m);
                assertPassage(s.Passages(103)[0], codeAcces.Mauvais_Lecteur, 0m);
                assertPassage(s.Passages(104)[0], codeAcces.CalendrierNoAcces, 0m);
            }
        }

        [Fact]
        public void WrongDayOrHour_OnRegimeRule_IndividualRule_AndPrestationHours()
        {
            using (Site s = new Site())
            {
                string[] hours = otherHours();
                // This is today's day as an uppercase French name, used directly as the ACCES
                // column (LUNDI … DIMANCHE). Zeroing it closes rule 120 for today only.
                string today = QUAMERADateTime.DayOfWeekToFrenchString(DateTime.Now).ToUpper();
                s.Regime(2, "Autre jour", allowed: false);
                s.Acces(120, Dejeuner, 3, 2, 2);
                s.Exec("update ACCES set " + today + " = 0 where ID = 120");
                s.Regime(3, "Autre heure", allowed: false);
                // Regime 3 is open every day but only during the otherHours window, so a check now
                // falls outside it.
                s.Acces(130, Dejeuner, 3, 3, 2, ", DEBUT, FIN", ", " + hours[0] + ", " + hours[1]);
                string otherDay = s.Individu(101, 2);
                string otherHour = s.Individu(102, 3);
                // individual rules (times read back as TIME): restricted to other hours; allowed now despite his regime
                string restricted = s.Individu(103);
                // An individual-level rule of type 3 restricts 103 to the other-hours window. It
                // overrides the allowed regime 1 rule and gives Hors_Horaire.
                s.Acces(903, Dejeuner, 5, 103, 3, ", DEBUT, FIN", ", " + hours[0] + ", " + hours[1]);
                string allowedNow = s.Individu(104, 2);
                // An individual-level allowed rule spanning nearly the whole day lets 104 pass
                // although his regime 2 has no rule. He is still charged 3.50.
                s.Acces(904, Dejeuner, 5, 104, 2, ", DEBUT, FIN", ", '12-30-1899 00:00:01', '12-30-1899 23:59:58'");

                Assert.Equal(codeAcces.Mauvais_Jour, s.Check(otherDay, Self).codeRetour);
                Assert.Equal(codeAcces.Hors_Horaire, s.Check(otherHour, Self).codeRetour);
                Assert.Equal(codeAcces.Hors_Horaire, s.Check(restricted, Self).codeRetour);
                Assert.Equal(codeAcces.Passage_Autorise, s.Check(allowedNow, Self).codeRetour);
                assertPassage(s.Passages(101)[0], codeAcces.Mauvais_Jour, 0m);
                assertPassage(s.Passages(102)[0], codeAcces.Hors_Horaire, 0m);
                assertPassage(s.Passages(104)[0], codeAcces.Passage_Autorise, 3.50m);

                // the lunch prestation itself open at other hours only
                s.Exec("insert into HEURE_ACCES (ACCES, HEURE_DEBUT, HEURE_FIN) values (100, " + hours[0] + ", " + hours[1] + ")");
                string regular = s.Individu(105);
                Assert.Equal(codeAcces.Refus_Autorisation, s.Check(regular, Self).codeRetour);
            }
        }

        [Fact]
        public void DailyQuota_OfTheRegime_AndPlacesOfThePrestation()
        {
            using (Site s = new Site())
            {
                // The next three updates together give one lunch per day for regime 2 and two
                // places on Dejeuner.
                s.Exec("update PARAM_APPLI set RESTO_USE_MAX_PASS = 1");
                s.Exec("update PRESTATION set NB_PLACE = 2 where ID = 10");
                s.Regime(2, "Un repas", ", NPASSAGERESTO", ", 1");
                string once = s.Individu(101, 2);
                string second = s.Individu(102);
                string third = s.Individu(103);

                Assert.Equal(codeAcces.Passage_Autorise, s.Check(once, Self).codeRetour);
                // The second try of 101 hits his daily quota of 1. Its message is the HH:mm of his
                // first passage, read back from that row.
                CheckAccesInfos again = s.Check(once, Self);
                Assert.Equal(codeAcces.Quota_Prestation_jour, again.codeRetour);
                Assert.Equal(((DateTime)s.Passages(101)[0]["HEURE"]).ToString("HH:mm"), again.message);
                Assert.Equal(codeAcces.Passage_Autorise, s.Check(second, Self).codeRetour);
                CheckAccesInfos full = s.Check(third, Self);
                // 101's first passage and 102 fill the two places, while 101's refused retry does
                // not take one. So 103 is refused, with the message saying the daily quota of the
                // prestation is reached.
                Assert.Equal(codeAcces.Droits_Epuises, full.codeRetour);
                Assert.Equal("Quota prestation/jour atteint", full.message);

                assertPassage(s.Passages(101)[1], codeAcces.Quota_Prestation_jour, 0m);
                assertPassage(s.Passages(103)[0], codeAcces.Droits_Epuises, 0m);
            }
        }

        [Fact]
        public void AntiPassBack_RefusesASecondEntryWithinTheDelay_ForRegimesThatAskIt()
        {
            using (Site s = new Site())
            {
                // Regime 2 asks for anti-pass-back. Combined with the 60-second delay of reader 3,
                // a second entry within 60 seconds is refused.
                s.Regime(2, "Interne", ", ANTI_PASS_BACK", ", 1");
                string interne = s.Individu(101, 2);
                string externe = s.Individu(102);

                CheckAccesInfos first = s.Check(interne, Porte);
                Assert.Equal(codeAcces.Passage_Autorise, first.codeRetour);
                Assert.Equal(Service.C_Acces, first.service);
                // At the gate the message is the reader's designation.
                Assert.Equal("Portail", first.message);
                Assert.Equal(1, first.countPassageOnReader);
                // The immediate re-entry is refused with Quota_Prestation_jour. Regime 1 (externe)
                // has no anti-pass-back and enters twice.
                Assert.Equal(codeAcces.Quota_Prestation_jour, s.Check(interne, Porte).codeRetour);
                Assert.Equal(codeAcces.Passage_Autorise, s.Check(externe, Porte).codeRetour);
                Assert.Equal(codeAcces.Passage_Autorise, s.Check(externe, Porte).codeRetour);

                DataRowCollection p = s.Passages(101);
                Assert.Equal(2, p.Count);
                Assert.Equal(3, (int)p[0]["SERVICE"]);
                Assert.Equal(Entree, (int)p[0]["PRESTATION"]);
                assertPassage(p[1], codeAcces.Quota_Prestation_jour, 0m);
                Assert.Equal(2, s.Passages(102).Count);
            }
        }

        [Fact]
        public void Finance_TicketWalletDebitedUntilDebtor_PrepaidForfaitAllowedUntilItsEndOfRights()
        {
            using (Site s = new Site())
            {
                // With a wallet of 8 and 3.50 per meal, the balance goes 8 → 4.50 → 1. The third
                // meal is then refused, since 1 is below 3.50.
                string debtor = s.Individu(101, 1, 8m);
                s.Regime(2, "Forfait", forfaitTicket: 1);
                // Regime 2 is a 90 forfait. This individual has an empty ticket wallet plus a
                // sub-service 1 forfait wallet of 90.
                string paid = s.Individu(102, 2, 0m);
                long paidForfait = s.Wallet(102, 1, 90m);
                string unpaid = s.Individu(103, 2, 0m);
                // Same forfait regime, but the sub-service 1 wallet holds nothing.
                s.Wallet(103, 1, 0m);

                // room for two meals of 3.50: the wallet is debited by each paid passage
                Assert.Equal(codeAcces.Passage_Autorise, s.Check(debtor, Self).codeRetour);
                CheckAccesInfos r = s.Check(debtor, Self);
                Assert.Equal(codeAcces.Passage_Autorise, r.codeRetour);
                Assert.Equal(1m, r.soldeService);
                r = s.Check(debtor, Self);
                Assert.Equal(codeAcces.Droits_Epuises, r.codeRetour);
                assertPassage(s.Passages(101)[2], codeAcces.Droits_Epuises, 0m);

                r = s.Check(paid, Self);
                Assert.Equal(codeAcces.Passage_Autorise, r.codeRetour);
                // The end of rights of the paid forfait is FINT2 (today+60). The passage costs 0
                // and links to the forfait wallet, not the ticket wallet.
                Assert.Equal(DateTime.Today.AddDays(60), r.finDroits);
                DataRow p = s.Passages(102)[0];
                assertPassage(p, codeAcces.Passage_Autorise, 0m);
                Assert.Equal(paidForfait, (long)(int)p["PORTE_MONNAIE"]);

                r = s.Check(unpaid, Self);
                Assert.Equal(codeAcces.Droits_Epuises, r.codeRetour);
                // The unpaid forfait's end of rights is DEBUTT2 (today-30), the start of the
                // quarter.
                Assert.Equal(DateTime.Today.AddDays(-30), r.finDroits);
            }
        }

        [Fact]
        public void Reservation_RequiredThenMadeOnTheKioskThenConsumedAtTheRestaurant()
        {
            using (Site s = new Site())
            {
                s.Exec("update SERVICE set ACTIF = 1 where ID = 4");
                // This allows reserving prestation 10 on today's weekday, as numbered by
                // DayOfWeek_Lundi1.
                s.Exec("insert into RESA_JOURS (DEBUT, FIN, JOUR_RESERVER, PRESTATION) values ('12-30-1899 00:00:00', '01-07-1900 00:00:00', "
                    + QUAMERADateTime.DayOfWeek_Lundi1(DateTime.Today) + ", 10)");
                // On regime 1's Dejeuner tariff, DAYS_RESA_BLOQUANT has seven 1s and DEBIT_RESA is
                // set. A reservation is then required every day and is paid at the kiosk.
                s.Exec("update TARIF set DAYS_RESA_BLOQUANT = '1111111', DEBIT_RESA = 1 where ID = 1001");
                string badge = s.Individu(101);
                // These hours on rule 100 cover the whole day, so the only refusal left at Self is
                // the missing reservation.
                s.Exec("insert into HEURE_ACCES (ACCES, HEURE_DEBUT, HEURE_FIN) values (100, '12-30-1899 00:00:00', '12-30-1899 23:59:59')");

                Assert.Equal(codeAcces.Resa_Obligatoire, s.Check(badge, Self).codeRetour);
                // The expected reservation target is today's meal 2, which lets the kiosk passage
                // below record DATE_REPAS_RESA today.
                ReservationControl.JourRepasResa jourRepas = ReservationControl.getJourRepasResa(s.Conn);
                Assert.Equal(DateTime.Today, jourRepas.jour);
                Assert.Equal(2, jourRepas.repas);

                CheckAccesInfos resa = s.Check(badge, BorneResa);
                Assert.Equal(codeAcces.Passage_Autorise, resa.codeRetour);
                Assert.Equal(Service.C_Reservation, resa.service);
                // one reservation a day allowed for the prestation: the next individual is refused
                s.Exec("update PRESTATION set NB_RESERVATION = 1 where ID = 10");
                Assert.Equal(codeAcces.Resa_max_Atteind, s.Check(s.Individu(102), BorneResa).codeRetour);

                CheckAccesInfos meal = s.Check(badge, Self);
                Assert.Equal(codeAcces.Passage_Autorise, meal.codeRetour);
                // The reservation is consumed by the meal, so a second meal needs a new one.
                Assert.Equal(codeAcces.Resa_Obligatoire, s.Check(badge, Self).codeRetour);

                DataRowCollection p = s.Passages(101);
                // 102's kiosk refusal is not counted here, since Passages filters on INDIVIDU 101.
                Assert.Equal(4, p.Count);
                assertPassage(p[0], codeAcces.Resa_Obligatoire, 0m);
                assertPassage(p[1], codeAcces.Passage_Autorise, 3.50m);
                Assert.Equal(4, (int)p[1]["SERVICE"]);
                Assert.Equal(DateTime.Today, (DateTime)p[1]["DATE_REPAS_RESA"]);
                // the meal consumes the reservation, already paid
                assertPassage(p[2], codeAcces.Passage_Autorise, 0m);
                Assert.Equal(p[1]["ID"], p[2]["RESERVATION"]);
                assertPassage(p[3], codeAcces.Resa_Obligatoire, 0m);
            }
        }

        [Fact]
        public void ForgottenBadge_NeedsThePassword_AndCountsAgainstTheQuota()
        {
            using (Site s = new Site())
            {
                // Regime 1 allows one forgotten-badge passage, counted per quarter in
                // BADGE_OUBLI_INDIVIDU.
                s.Exec("update REGIME set BADGE_OUBLI_N_MAX = 1 where ID = 1");
                s.Individu(101, 1, 20m, ", BADGE_OUBLI_PASS", ", '4321'");
                // The input is the bare number 101 instead of the badge Individu returns. The same
                // object is sent three times, changing only badgeOubliPass.
                SendCheckAccesInfo input = new SendCheckAccesInfo("101", Self);

                input.badgeOubliPass = "0000";
                Assert.Equal(codeAcces.PasseNonValide, s.Module.checkAcces(input).codeRetour);
                input.badgeOubliPass = "4321";
                Assert.Equal(codeAcces.Passage_Autorise, s.Module.checkAcces(input).codeRetour);
                // The third try has the right password but the quota of 1 is used up.
                Assert.Equal(codeAcces.NBadgeOubli, s.Module.checkAcces(input).codeRetour);

                DataRowCollection p = s.Passages(101);
                // Only the accepted try is in PASSAGE. The wrong-password and over-quota tries
                // write none.
                Assert.Equal(1, p.Count);
                assertPassage(p[0], codeAcces.Passage_Autorise, 3.50m);
                Assert.Equal(1, (int)p[0]["BADGE_OUBLI"]);
                Assert.Equal("Badge oublié", p[0]["MESSAGES"]);
                Assert.Equal(1, s.Conn.SelectInt("select NPASSAGE from BADGE_OUBLI_INDIVIDU where INDIVIDU = 101 and TRIMESTRE = 2 and ANNEE = " + DateTime.Today.Year));
            }
        }

        [Fact]
        public void TechnicalBadges_ToggleTheAccessAndDebitControls()
        {
            using (Site s = new Site())
            {
                s.Regime(2, "Sans accès", allowed: false);
                string noRule = s.Individu(101, 2);
                string debtor = s.Individu(102, 1, 0m);
                // Function 3 toggles the access control and function 4 toggles the debit control,
                // each one flip per read.
                string cleAcces = technicalBadge(3), cleDebit = technicalBadge(4);

                CheckAccesInfos r = s.Check(cleAcces, Self);
                Assert.Equal(codeAcces.Badge_Inapplicable, r.codeRetour);
                Assert.Equal("Contrôle accès désactivé", r.message);
                // generalParams is reached through the type, so the flag is shared state and not
                // tied to this module instance. Each key is read twice below so that both controls
                // end enabled again.
                Assert.True(CheckAccesGeneralParams.generalParams.NotCheckAcces);
                Assert.Equal(codeAcces.Passage_Autorise, s.Check(noRule, Self).codeRetour);
                Assert.Equal("Contrôle accès activé", s.Check(cleAcces, Self).message);
                Assert.Equal(codeAcces.Pas_acces, s.Check(noRule, Self).codeRetour);

                Assert.Equal("Contrôle débit désactivé", s.Check(cleDebit, Self).message);
                // With the debit control off, the 0 wallet does not refuse; once it is back on,
                // the same individual gets Droits_Epuises.
                Assert.Equal(codeAcces.Passage_Autorise, s.Check(debtor, Self).codeRetour);
                Assert.Equal("Contrôle débit activé", s.Check(cleDebit, Self).message);
                Assert.Equal(codeAcces.Droits_Epuises, s.Check(debtor, Self).codeRetour);
                Assert.False(CheckAccesGeneralParams.generalParams.NotCheckDroit);

                // no passage for the technical badges
                Assert.Equal(4, s.Conn.SelectInt("select count(*) from PASSAGE"));
            }
        }

        [Fact]
        public void ForcedRefusal_ReRunsTheLastRefusalOfTheReaderAsForced()
        {
            using (Site s = new Site())
            {
                string debtor = s.Individu(101, 1, 0m);
                string other = s.Individu(102, 1, 0m);

                Assert.Equal(codeAcces.Droits_Epuises, s.Check(debtor, Self).codeRetour);
                // Badge 2 re-runs the last refusal of reader Self, here 101's Droits_Epuises, as
                // an allowed passage that is charged 3.50.
                CheckAccesInfos forced = s.Check(technicalBadge(2), Self);
                Assert.Equal(codeAcces.Passage_Autorise, forced.codeRetour);
                Assert.Equal(101, forced.individu.ID);

                DataRowCollection p = s.Passages(101);
                Assert.Equal(2, p.Count);
                // The refused and forced rows point at each other through PASSAGE.
                Assert.Equal(p[1]["ID"], p[0]["PASSAGE"]);
                Assert.Equal(p[0]["ID"], p[1]["PASSAGE"]);
                Assert.Equal(1, (int)p[1]["FORCED"]);
                assertPassage(p[1], codeAcces.Passage_Autorise, 3.50m);
                Assert.Equal("Passage forcé", p[1]["MESSAGES"]);

                // nothing left to force; the interface call forces the next refusal
                Assert.Equal(codeAcces.Pas_De_Passage, s.Check(technicalBadge(2), Self).codeRetour);
                Assert.Equal(codeAcces.Droits_Epuises, s.Check(other, Self).codeRetour);
                // forcerRefus takes the individual and the reader directly. It turns 102's refusal
                // into one forced passage with REFUS 0.
                Assert.Equal(codeAcces.Passage_Autorise, s.Module.forcerRefus(102, Self).codeRetour);
                Assert.Equal(1, s.Conn.SelectInt("select count(*) from PASSAGE where INDIVIDU = 102 and FORCED = 1 and REFUS = 0"));
            }
        }
    }
}
