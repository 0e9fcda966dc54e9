/*
 * Decides whether a meal reservation is allowed, using the RESA_JOURS, PASSAGE, conge,
 * INDIVIDU/REGIME and PRESTATION tables through a DataConnectionMIVENIX. A static cached flag
 * records whether reservation is switched on at all. For a request held in a ResaInfos,
 * loadJourReserver_fromTableResaJours finds the weekly window that contains jourOfResa and derives
 * the day being booked (jourReserved). checkFinResaAtteind then checks that window's end, and
 * checkReservation runs the holiday, duplicate and capacity checks in turn. A refusal from any of
 * these checks is an AccesException carrying a codeAcces value, so a check that returns normally
 * has passed.
 */
namespace MIVENIX
{
    using System;
    using QUAMERA;
    using System.Data;

    public class ReservationControl
    {
        private DataConnectionMIVENIX _data;
        private ResaInfos _resa;
        private bool _resaMultiple;
        private int _NResaMax;
        /// <summary>
        /// Only the write to isActive_ takes this lock; the read in isActive and the reset in
        /// forceloadgeneralParamsFrombase do not.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Tri-state cache: Unset means the database has not been read yet, and isActive reports
        /// false until it has.
        /// </summary>
        private static QUAMERABool isActive_ = QUAMERABool.Unset;

        public static bool isActive()
        {
            return (isActive_ == QUAMERABool.True);
        }

        /// <summary>
        /// Reads the database only while the flag is Unset, so later calls return at once.
        /// Reservation counts as active when SERVICE row 4 has actif = 1 and either a REPAS row
        /// allows reservation or RESA_JOURS has any rows.
        /// </summary>
        public static void loadgeneralParamsFrombase(DataConnectionMIVENIX dataConnection)
        {
            if (isActive_ == QUAMERABool.Unset)
            {
                QUAMERABool v_active = QUAMERABool.False;

                try
                {
                    if (dataConnection.SelectInt("select actif from SERVICE where id=4") == 1)
                    {
                        if ((dataConnection.SelectInt("select count(*) as N   from REPAS where RESA_POSSIBLE = 1") > 0)
                            || (dataConnection.SelectInt("select count(*) as N from RESA_JOURS") > 0)
                            )
                        {
                            v_active = QUAMERABool.True;
                        }
                    }
                }
                catch 
                {
                    // If any of the queries fails, reservation is treated as active rather than
                    // disabled.
                    v_active = QUAMERABool.True;
                }


                lock (lockObject)
                {
                    if (isActive_ != v_active)
                    {
                        isActive_ = v_active;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cache so the next load goes to the database again, for example after the
        /// settings have changed.
        /// </summary>
        public static void forceloadgeneralParamsFrombase(DataConnectionMIVENIX dataConnection)
        {
            isActive_ = QUAMERABool.Unset;
            loadgeneralParamsFrombase(dataConnection);

        }

        /// <summary>
        /// _resa is not set here; checkReservation must run before checkNRepasSemaine, which reads
        /// it.
        /// </summary>
        public ReservationControl(DataConnectionMIVENIX database)
        {
            this._data = database;
        }

        public void loadJourReserver_fromTableResaJours(ResaInfos v_resa)
        {
            if (v_resa == null)
            {
                v_resa = new ResaInfos();
            }

            // Maps jourOfResa onto a fixed reference week that starts on this base date. It adds
            // the weekday index from DayOfWeekToInt and keeps the time of day, so the value can be
            // compared with the debut/fin values stored in RESA_JOURS.
            DateTime jourAjour = new DateTime(1899, 12, 30);

            string sql_jourheure = QUAMERAFirebird.ToSQLJourHeure(jourAjour.AddDays(QUAMERADateTime.DayOfWeekToInt(v_resa.jourOfResa)).Add(v_resa.jourOfResa.TimeOfDay));

            // The first clause matches a window with debut < x < fin. The other two match windows
            // that wrap past the end of the week (debut > fin), where x is either after debut or
            // before fin.
            string sql = " select * from RESA_JOURS "
                + " where  (( " + sql_jourheure + " > debut) and (" + sql_jourheure + "< fin))"
                + "   or ((" + sql_jourheure + " > debut) and (debut > fin))"
                + "   or ((" + sql_jourheure + " < fin) and (debut > fin))";

            DataTable dt = _data.Select(sql);

            if (dt.Rows.Count == 0)
            {
                throw new AccesException(MIVENIX.codeAcces.No_resa_repas);
            }

            // Prefers a window whose lecteur matches the request; otherwise it falls back to the
            // first window found.
            DataRow[] rows = dt.Select(" lecteur = " + v_resa.lecteur);
            DataRow row = null;

            if (rows.Length == 0)
            {
                row = dt.Rows[0];
            }
            else
            {
                row = rows[0];
            }


            // Rejects the request when the chosen window belongs to a different, non-null lecteur.
            // This can happen only through the first-row fallback.
            if (v_resa.lecteur != 0 && (row["lecteur"] != DBNull.Value) && ((int)row["lecteur"]) != v_resa.lecteur)
            {
                throw new AccesException(MIVENIX.codeAcces.No_resa_repas);
            }

            if (v_resa.prestation == 0)
            {
                v_resa.prestation = (row["prestation"] != DBNull.Value) ? ((int)row["prestation"]) : 0;
            }

            int jourReservedTable = (row["JOUR_RESERVER"] != DBNull.Value) ? (int)row["JOUR_RESERVER"] : 0;

            // Moves forward to the next occurrence of JOUR_RESERVER. If DayOfWeek_Lundi1 gives 3
            // and JOUR_RESERVER is 5, the reserved day is 2 days later; if JOUR_RESERVER is 2, it
            // is 7 - 3 + 2 = 6 days later; if they are equal, it is the same day.
            if (QUAMERADateTime.DayOfWeek_Lundi1(v_resa.jourOfResa) <= jourReservedTable)
            {
                v_resa.jourReserved = v_resa.jourOfResa.AddDays(jourReservedTable - QUAMERADateTime.DayOfWeek_Lundi1(v_resa.jourOfResa)).Date;
            }
            else
            {
                v_resa.jourReserved = v_resa.jourOfResa.AddDays(7 - QUAMERADateTime.DayOfWeek_Lundi1(v_resa.jourOfResa) + jourReservedTable).Date;
            }

        }

        /// <summary>
        /// Must run after jourReserved has been set. It refuses a reserved day that compareDate
        /// places before today, then refuses when the window end from getFinResa is earlier than
        /// jourOfResa.
        /// </summary>
        public void checkFinResaAtteind(ResaInfos v_resa)
        {
            if (QUAMERADateTime.compareDate(v_resa.jourReserved, DateTime.Now) < 0)
            {
                throw new AccesException(MIVENIX.codeAcces.Service_Ferme);
            }

            DateTime finDate = this.getFinResa(v_resa);

            checkFinResa(v_resa, finDate);
        }

        public void checkFinResa(ResaInfos v_resa, DateTime fin)
        {

            if (fin < v_resa.jourOfResa)
            {
                throw new AccesException(MIVENIX.codeAcces.No_resa_repas);
            }

        }

        /// <summary>
        /// Looks for the window of the reserved weekday. The prestation and lecteur filters are
        /// added only when those values are non-zero, and rows with a null prestation or lecteur
        /// also match. The first row is used and its end is computed by getFinJourAReserver.
        /// </summary>
        public DateTime getFinResa(ResaInfos v_resa)
        {

            string sql = " select * from RESA_JOURS where"
              + " JOUR_RESERVER = " + QUAMERADateTime.DayOfWeek_Lundi1(v_resa.jourReserved).ToString()
            + ((v_resa.prestation != 0) ? (" and (prestation = " + v_resa.prestation.ToString() + " or prestation is null) ") : "")
            + ((v_resa.lecteur != 0) ? (" and (lecteur = " + v_resa.lecteur.ToString() + " or lecteur is null)") : "");

            DataTable dt = _data.Select(sql);

            if (dt.Rows.Count == 0)
            {
                throw new AccesException(MIVENIX.codeAcces.No_resa_repas);
            }

            Resa_jours_list.Item row = getResaJourFromRow(dt.Rows[0]);

            return row.getFinJourAReserver(v_resa.jourReserved);



        }

        protected Resa_jours_list.Item getResaJourFromRow(DataRow row)
        {
            Resa_jours_list.Item item = new Resa_jours_list.Item();
            item.debut = row.getDateTime("debut");
            item.fin = row.getDateTime("fin");
            item.jour_reserver = (byte)row.getInt("jour_reserver");
            item.lecteur = row.getInt("lecteur");
            item.prestation = row.getInt("prestation");

            return item;
        }

        /// <summary>
        /// Takes the offset of a stored debut/fin from dateO plus one day, and applies it to
        /// lundiOfWeek of the current date. getFinNextWeek below applies the same offset one week
        /// later.
        /// </summary>
        public static DateTime currentDateFromResaJourFinOrDebut(DateTime dateheureTableResaJour)
        {
            TimeSpan ts = dateheureTableResaJour.Subtract(QUAMERAFirebird.dateO.AddDays(1));

            return QUAMERADateTime.lundiOfWeek(DateTime.Now).Add(ts);

        }

        public static DateTime getFinNextWeek(DateTime dateheureTableResaJour)
        {
            TimeSpan ts = dateheureTableResaJour.Subtract(QUAMERAFirebird.dateO.AddDays(1));

            return QUAMERADateTime.lundiOfWeek(DateTime.Now).AddDays(7).Add(ts);

        }

        public struct JourRepasResa
        {
            public DateTime jour;
            public int repas;
        }

        /// <summary>
        /// Works out the day and repas that a reservation made right now would target. lecteur 0
        /// skips the lecteur rejection in loadJourReserver_fromTableResaJours.
        /// </summary>
        public static JourRepasResa getJourRepasResa(DataConnectionMIVENIX v_data)
        {
            ReservationControl rc = new ReservationControl(v_data);
            ResaInfos ri = new ResaInfos();
            ri.jourOfResa = DateTime.Now;
            ri.lecteur = 0;

            rc.loadJourReserver_fromTableResaJours(ri);
            ri.repas = Prestation.getRepasOfPrestation(v_data, ri.prestation);

            JourRepasResa retour;
            retour.jour = ri.jourReserved;
            retour.repas = ri.repas;
            return retour;


        }

        /// <summary>
        /// Keeps the request in _resa for the private checks. Order matters:
        /// checkRepasAlreadyReserved also fills _resa.repas, _NResaMax and _resaMultiple, and each
        /// check throws on refusal.
        /// </summary>
        public void checkReservation(ResaInfos v_resa)
        {
            this._resa = v_resa;

            this.checkConges();
            this.checkRepasAlreadyReserved();
            this.checkNResaMaxForPrestation();



        }

        private void checkConges()
        {
            string sql = "select count(*) as N from conge where " + QUAMERAFirebird.ToSQLJour(_resa.jourReserved) + " between debut and fin";

            bool hasCong = false;

            // A failing conge query is swallowed, so the day is then treated as not a holiday.
            try
            {
                hasCong = _data.SelectInt(sql) > 0;
            }
            catch
            {

            }


            if (hasCong)
            {
                throw new AccesException(MIVENIX.codeAcces.No_resa_repas, "Jour de congé");
            }
        }

        /// <summary>
        /// Returns the day after the end of the first holiday containing jourReserved. That next
        /// day is not checked against other holidays. On no match or any error, the input is
        /// returned unchanged.
        /// </summary>
        public DateTime getNextJourNotCongeIfConge(DateTime jourReserved)
        {
            try
            {
                string sql = "select debut, fin from conge where " + QUAMERAFirebird.ToSQLJour(jourReserved) + " between debut and fin";

                DataTable dt = _data.Select(sql);

                if (dt.Rows.Count > 0)
                {
                    DateTime fin = (DateTime)dt.Rows[0][1];

                    return fin.AddDays(1).Date;

                }

                return jourReserved;
            }
            catch {
                return jourReserved;
            }
        }

        protected void checkRepasAlreadyReserved()
        {
            // When no row is found or a column is null, the fields keep their earlier values; on a
            // new instance these are false and 0.
            DataTable dt = _data.Select("select NPASSAGERESTO, RESA_MULTIPLE from INDIVIDU I  join REGIME R on r.id = i.regime where i.id=" + _resa.individu);

            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["NPASSAGERESTO"] != DBNull.Value)
                {
                    _NResaMax = (int)dt.Rows[0]["NPASSAGERESTO"];
                }

                if (dt.Rows[0]["RESA_MULTIPLE"] != DBNull.Value)
                {
                    _resaMultiple = ((int)dt.Rows[0]["RESA_MULTIPLE"]) == 1;
                }

            }

            if (_resa.repas == 0)
            {
                _resa.repas = Prestation.getRepasOfPrestation(_data, _resa.prestation);
            }

            // Counts accepted passages (not refused, or forced) for this individual on the
            // reserved day. It matches by prestation when one is set, otherwise by repas.
            int n = _data.SelectInt("select count(id) from PASSAGE p where "
             + QUAMERAFunctions.IfThen(_resa.prestation != 0, " prestation = " + _resa.prestation.ToString(), " IDRepas = " + _resa.repas.ToString())
             + " and INDIVIDU = " + _resa.individu
             + " and DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(_resa.jourReserved)
             + " and (REFUS =0 or forced = 1)");

            if (!_resaMultiple && n > 0)
            {
                throw new AccesException(MIVENIX.codeAcces.Deja_Reserve, QUAMERADateTime.getFrenchJourMonthShort(_resa.jourReserved));
            }

            // With multiple reservations allowed, a maximum of 99 or more means no limit. Example:
            // _NResaMax 2 with 2 existing passages is refused. If _NResaMax is still 0, any count,
            // including zero, is refused.
            if (_resaMultiple && n >= _NResaMax && _NResaMax < 99)
            {

                throw new AccesException(codeAcces.Resa_max_Atteind);
            }


        }

        /// <summary>
        /// A limit of 7, or any value of 0 or less, means no weekly limit.
        /// </summary>
        public void checkNRepasSemaine(int NJoursSemaine)
        {
            if (NJoursSemaine == 7 || NJoursSemaine <= 0)
            {
                return;
            }

            int jourSemaine = QUAMERADateTime.DayOfWeekToInt(_resa.jourReserved);

            // Builds the seven-day span around jourReserved. If DayOfWeekToInt gives 3, du is 2
            // days before and au is 4 days after.
            DateTime du = _resa.jourReserved.Date.AddDays(-(jourSemaine - 1));
            DateTime au = _resa.jourReserved.Date.AddDays(7 - jourSemaine);

            // Counts distinct days of accepted activity for this prestation. It includes service 1
            // passages in the span, and service 4 reservations in the span that no other PASSAGE
            // row points to through RESERVATION, so a reservation already consumed is not counted
            // twice.
            int n = _data.SelectInt("select count(distinct jour) from PASSAGE p1 "
            + " where (INDIVIDU = " + _resa.individu + ")"
            + " and (REFUS = 0 or FORCED = 1) "
            + " and ((service=1  and jour >= " + QUAMERAFirebird.ToSQLJour(du) + " and jour <= " + QUAMERAFirebird.ToSQLJour(au) + ")"
            + " or (service = 4 and DATE_REPAS_RESA >= " + QUAMERAFirebird.ToSQLJour(du) + " AND DATE_REPAS_RESA <= " + QUAMERAFirebird.ToSQLJour(au)
            + " and not exists (select RESERVATION from PASSAGE p2 where p1.id = p2.RESERVATION) ))"
            + " and prestation=" + _resa.prestation.ToString()
            );

            if (n >= NJoursSemaine)
            {
                throw new AccesException(codeAcces.Resa_Fermee);
            }


        }

        /// <summary>
        /// NB_RESERVATION of 0 or less means no daily cap. Otherwise it counts accepted service 4
        /// reservations for this prestation on the reserved day, and refuses once that count
        /// reaches the cap.
        /// </summary>
        protected void checkNResaMaxForPrestation()
        {
            int nmax = _data.SelectInt("select NB_RESERVATION from PRESTATION where id = " + _resa.prestation.ToString());


            if (nmax > 0)
            {

                if (_data.SelectInt(" select count(*) from PASSAGE"
                + " where"
                + "   DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(_resa.jourReserved)
                + " and service = 4"
                + " and (refus = 0 or forced = 1)"
                + " and prestation = " + _resa.prestation.ToString()
                ) >= nmax)
                {
                    throw new AccesException(codeAcces.Resa_max_Atteind);
                }
            }
        }


    }
}
