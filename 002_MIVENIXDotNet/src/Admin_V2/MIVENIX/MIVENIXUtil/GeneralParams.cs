/*
 * Keeps process-wide parameter objects loaded from the database and refreshes them when they are
 * missing, when the calendar day changes, or when PARAMETRES_GENERAUX reports a trimestre that
 * differs from the cached one. GeneralParams drives the refresh by calling the loaders of
 * ReservationControl, IndivInfo, TrimestreInfo, ParamBourses, Badge, CheckAccesGeneralParams and
 * QuotientFamilial, and it remembers the date and trimestre of the last full load. IndivInfo
 * builds SELECT statements over INDIVIDU and fills instances from the rows, single or as a list.
 * Prestation loads prestations and matches them to a repas through overlapping HEURE_ACCES time
 * ranges. Most IndivInfo and Prestation paths read CheckAccesGeneralParams.generalParams, so a
 * general-parameter load must have run before they are called.
 */
using System;
using System.Collections;
using System.Data;

namespace MIVENIX
{
    /// <summary>
    /// All members are static; the shared state is the date and trimestre of the last full load,
    /// each written under its own lock object.
    /// </summary>
    public class GeneralParams
    {
        private static object _lockcurrentDate = new object();
        /// <summary>
        /// Set to today's date when the type is initialized, so the first day-change check made on
        /// that same day returns false.
        /// </summary>
        private static DateTime currentDate = DateTime.Now.Date;
        private static object _lockcurrentTrimestre=new object();
        /// <summary>
        /// Starts at 0, so the first trimestre check triggers a full reload unless the stored
        /// TRIMESTRECOURANT is also 0.
        /// </summary>
        private static int currentTrimestre = 0;

        /// <summary>
        /// Unconditional full reload. It forces the reservation parameters and IndivInfo static
        /// infos to reload, builds new TrimestreInfo and ParamBourses instances, and reloads the
        /// Badge and CheckAcces parameter objects in place. It then records today's date and the
        /// trimestre of the freshly built TrimestreInfo as the new reference values.
        /// </summary>
        public static void loadGeneralParams(DataConnectionMIVENIX dataConnection)
        {
            ReservationControl.forceloadgeneralParamsFrombase(dataConnection);
            IndivInfo.forceloadStaticInfos(dataConnection);
            // Must come before the lock at the end, which reads the trimestre from this new
            // instance.
            TrimestreInfo.trimestreInfo = new TrimestreInfo(dataConnection, true);
            ParamBourses.paramBourses = new ParamBourses(dataConnection, true);
            // The object is created only when missing, but loadFromBase runs in either case, so an
            // existing instance is refreshed in place rather than replaced.
            if (Badge.badgeParams == null)
            {
                Badge.badgeParams = new BadgeParams();
            }
            Badge.badgeParams.loadFromBase(dataConnection);
            if (CheckAccesGeneralParams.generalParams == null)
            {
                CheckAccesGeneralParams.generalParams = new CheckAccesGeneralParams();
            }
            CheckAccesGeneralParams.generalParams.loadFrombase(dataConnection);
            QuotientFamilial.loadQuotientFamilialParams(dataConnection);
            // Recorded after all loads, so the day-change and trimestre checks compare against the
            // state that was just loaded.
            lock (_lockcurrentDate)
            {
                currentDate = DateTime.Now.Date;
            }
            lock (_lockcurrentTrimestre)
            {
                // Taking the value from the new TrimestreInfo overwrites whatever the trimestre
                // check stored just before calling this method.
                currentTrimestre = TrimestreInfo.trimestreInfo.trimestre;
            }
        }

        /// <summary>
        /// Lazy load. The reservation, static-info and quotient loaders are called every time, and
        /// IndivInfo.loadStaticInfos returns at once after its first run. The other objects are
        /// built only when null. The return value reflects only CheckAccesGeneralParams: it is true
        /// when that object was missing and has just been loaded, even if the others already
        /// existed. This method never updates currentDate or currentTrimestre.
        /// </summary>
        public static bool loadGeneralParams_ifNull(DataConnectionMIVENIX dataConnection)
        {
            ReservationControl.loadgeneralParamsFrombase(dataConnection);
            IndivInfo.loadStaticInfos(dataConnection);
            QuotientFamilial.loadQuotientFamilialParams(dataConnection);
            if (TrimestreInfo.trimestreInfo == null)
            {
                TrimestreInfo.trimestreInfo = new TrimestreInfo(dataConnection, true);
            }
            if (ParamBourses.paramBourses == null)
            {
                ParamBourses.paramBourses = new ParamBourses(dataConnection, true);
            }
            if (Badge.badgeParams == null)
            {
                // Unlike the full reload, an existing BadgeParams is left untouched here.
                Badge.badgeParams = new BadgeParams();
                Badge.badgeParams.loadFromBase(dataConnection);
            }
            if (CheckAccesGeneralParams.generalParams == null)
            {
                CheckAccesGeneralParams.generalParams = new CheckAccesGeneralParams();
                CheckAccesGeneralParams.generalParams.loadFrombase(dataConnection);
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Returns true only when the date has moved past currentDate, after a full reload.
        /// Example: cached date is the 10th and the call comes at 00:05 on the 11th, so currentDate
        /// becomes the 11th, loadGeneralParams runs, and the method returns true.
        /// </summary>
        public static bool loadGeneralParams_ifDayChange(DataConnectionMIVENIX dataConnection)
        {
            var aDate =  DateTime.Now;
            if (aDate.Date == currentDate)
            {
                return false;
            }
            else
            {
                // currentDate is updated before the reload starts, so a concurrent caller arriving
                // during the reload sees the new day and returns false instead of starting a
                // second reload.
                lock (_lockcurrentDate)
                {
                    aDate =  DateTime.Now;
                    currentDate = aDate.Date;
                }
                loadGeneralParams(dataConnection);
                return true;
            }
        }

        /// <summary>
        /// Queries TRIMESTRECOURANT on every call, even when nothing has changed. Example: at
        /// startup currentTrimestre is 0 and the database holds 2, so the cache becomes 2, a full
        /// reload runs, and the method returns true. A later call that reads 2 again returns false.
        /// </summary>
        public static bool loadGeneralParams_ifTrimestreChange(DataConnectionMIVENIX dataConnection)
        {
            var aTrimestre = dataConnection.SelectInt("select p.TRIMESTRECOURANT from PARAMETRES_GENERAUX p");
            if (aTrimestre == currentTrimestre)
            {
                return false;
            }
            else
            {
                lock (_lockcurrentTrimestre)
                {
                    // Set before the reload so that other callers stop seeing a difference;
                    // loadGeneralParams then replaces it with
                    // TrimestreInfo.trimestreInfo.trimestre.
                    currentTrimestre = aTrimestre;
                }

                loadGeneralParams(dataConnection);
                return true;
            }
        }


        /// <summary>
        /// Stops at the first check that returns true. Example: on the first call
        /// CheckAccesGeneralParams is null, so only the lazy load runs. On a second call the same
        /// day, ifNull and ifDayChange both return false, and the trimestre check compares the
        /// database value with 0 and reloads everything.
        /// </summary>
        public static void loadGeneralParams_null_orTrimestreChange_orDayChange(DataConnectionMIVENIX dataConnection)
        {
            if (!loadGeneralParams_ifNull(dataConnection))
            {
                if (!loadGeneralParams_ifDayChange(dataConnection))
                {
                    loadGeneralParams_ifTrimestreChange(dataConnection);
                }
            }
        }

        /// <summary>
        /// Same steps as loadGeneralParams_ifTrimestreChange: it reads TRIMESTRECOURANT and
        /// performs a full reload of all parameters when the value differs from the cache.
        /// </summary>
        public static bool loadCheckAccesGeneralParams_ifChange(DataConnectionMIVENIX dataConnection)
        {
            var aTrimestre = dataConnection.SelectInt("select p.TRIMESTRECOURANT from PARAMETRES_GENERAUX p");
            if (aTrimestre == currentTrimestre)
            {
                return false;
            }
            else
            {
                lock (_lockcurrentTrimestre)
                {
                    currentTrimestre = aTrimestre;
                }

                loadGeneralParams(dataConnection);
                return true;
            }
        }

        /// <summary>
        /// Builds a French multi-line summary of the disabled checks, one line per flag, each
        /// ending with Environment.NewLine. It returns an empty string when the parameters are not
        /// loaded or no check is disabled.
        /// </summary>
        public static string ToStringDisplay()
        {
            string retVal = "";
            if (CheckAccesGeneralParams.generalParams == null)
            {
                return retVal;
            }
            if (CheckAccesGeneralParams.generalParams.NotCheckAcces)
            {
                retVal += "Contrôle d'accès désactivé" + Environment.NewLine;
            }
            if (CheckAccesGeneralParams.generalParams.NotCheckDroit)
            {
                retVal += "Contrôle financier désactivé" + Environment.NewLine;
            }
            if (CheckAccesGeneralParams.generalParams.NotCheckResaObligatoire)
            {
                retVal += "Contrôle résa obligatoire désactivé" + Environment.NewLine;
            }
            return retVal;
        }
    }

    /// <summary>
    /// Loads individuals from INDIVIDU, either one into this instance by badge or id, or as an
    /// array for listing. The static part caches whether messages are to be shown.
    /// </summary>
    public class IndivInfo : IndivInfoBase
    {
        private static object _lockStaticInfo = new object();
        /// <summary>
        /// Cached DISPLAY_MESSAGES flag; it decides whether single-individual queries also select
        /// the MESSAGES column.
        /// </summary>
        private static bool _withMessage;
        public static bool withMessage
        {
            get
            {
                return _withMessage;
            }
        }

        /// <summary>
        /// Set before the query runs, so a failing query, whose exception is swallowed, still
        /// counts as initialized. withMessage then keeps its previous value (false at first) until
        /// forceloadStaticInfos is called.
        /// </summary>
        private static bool _staticInfoInitialized;
        public static void loadStaticInfos(DataConnectionMIVENIX dataConnection)
        {
            if (_staticInfoInitialized)
                return;
            _staticInfoInitialized = true;
            try
            {
                // A stored value of 1 turns messages on; any other number turns them off.
                bool aValue = dataConnection.SelectInt("select DISPLAY_MESSAGES from TOUCHPANEL_PARAMS") == 1;
                lock (_lockStaticInfo)
                {
                    _withMessage = aValue;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clearing the flag first is what makes loadStaticInfos query again; the full reload in
        /// GeneralParams uses this.
        /// </summary>
        public static void forceloadStaticInfos(DataConnectionMIVENIX dataConnection)
        {
            _staticInfoInitialized = false;
            loadStaticInfos(dataConnection);
        }

        /// <summary>
        /// Filter options for LoadListIndiv; each false flag adds a restriction. A fresh instance
        /// keeps statut 2 (commensaux defaults to true) but excludes individuals without a badge
        /// and those in TEMPO divisions.
        /// </summary>
        public class GetListIndivParams
        {
            public bool individuWithoutBadge;
            public bool tempo;
            public string otherWhereClause;
            public bool commensaux = true;
        }

        /// <summary>
        /// With null parameters no WHERE clause is added, so every joined INDIVIDU row is returned.
        /// </summary>
        public static IndivInfo[] LoadListIndiv(DataConnectionMIVENIX dataConnection)
        {
            return LoadListIndiv(dataConnection, null);
        }

        /// <summary>
        /// These fragments are combined by getSQLClause and getSQLClauseWithBadgeTempo; sqlClause
        /// is sqlClauseSelect followed by sqlClauseFrom.
        /// </summary>
        private const string sqlClauseSelect = "SELECT distinct i.ID, i.BADGE, i.NOM, i.PRENOM, i.STATUT, i.REGIME, t.REGIME as REGIMET, i.DIVISION, d.DESIGNATION as DIVISION_DES ";
        private const string sqlClauseFrom = " from INDIVIDU i left join DIVISION d on i.division=d.id ";
        /// <summary>
        /// Left joins keep individuals with no regime or tarif, and their REGIMET comes back null.
        /// Because t.REGIME joins on r.id, REGIMET equals REGIME whenever a tarif exists, and
        /// several tarifs for one regime produce identical rows that DISTINCT collapses.
        /// </summary>
        private const string sqlClauseFromTarif = " left join regime r on i.regime = r.id left join tarif t on t.regime = r.id ";
        private const string sqlClause = "SELECT distinct i.ID, i.BADGE, i.NOM, i.PRENOM, i.STATUT, i.REGIME, t.REGIME as REGIMET, i.DIVISION, d.DESIGNATION as DIVISION_DES "+
                                         " from INDIVIDU i left join DIVISION d on i.division=d.id ";
        private const string sqlClauseWithMessage = "SELECT distinct i.ID, i.BADGE, i.NOM, i.PRENOM, i.STATUT, i.REGIME, t.REGIME as REGIMET, i.DIVISION, d.DESIGNATION as DIVISION_DES "+
                                                    " ,i.MESSAGES "+
                                                    " from INDIVIDU i left join DIVISION d on i.division=d.id ";

        /// <summary>
        /// Conditions are joined with " and " and prefixed with " where " only when at least one
        /// exists. Example with default parameters and temporary badges off: " where  badge is not
        /// null  and  (d.DESIGNATION not like '%TEMPO%'  or d.DESIGNATION is null) ". With
        /// commensaux false and both other flags true, the result is " where  statut &lt;&gt; 2 ".
        /// </summary>
        public static IndivInfo[] LoadListIndiv(DataConnectionMIVENIX dataConnection, GetListIndivParams listIndivParams)
        {
            string sqlWhere = "";
            if (listIndivParams != null)
            {
                if (!listIndivParams.commensaux)
                {
                    sqlWhere += " statut <> 2 ";
                }
                if (!listIndivParams.individuWithoutBadge)
                {
                    if (sqlWhere != "")
                        sqlWhere += " and ";
                    // When temporary badges are active, an individual without a main badge but
                    // with an active temporary badge counts as badged.
                    if (CheckAccesGeneralParams.generalParams.badgeTempoActif)
                        sqlWhere += " (badge is not null or (badge_tempo_actif = 1 and badge_tempo is not null))";
                    else
                        sqlWhere += " badge is not null ";
                }
                if (!listIndivParams.tempo)
                {
                    if (sqlWhere != "")
                        sqlWhere += " and ";
                    sqlWhere += " (d.DESIGNATION not like '%TEMPO%'  or d.DESIGNATION is null) ";
                }
                // Appended verbatim; it can refer to the aliases i, d, r and t that the query
                // joins.
                if (listIndivParams.otherWhereClause != null && listIndivParams.otherWhereClause != "")
                {
                    if (sqlWhere != "")
                        sqlWhere += " and ";
                    sqlWhere += listIndivParams.otherWhereClause;
                }
                if (sqlWhere != "")
                    sqlWhere = " where " + sqlWhere;
            }

            // List queries never include MESSAGES but always join regime and tarif. The rows are
            // sorted by last name, then first name.
            string sql = getSQLClause(false, true) + sqlWhere + " order by nom,prenom ";
            DataTable aDataTable = dataConnection.Select(sql);
            // The array is sized to the row count. A row whose LoadFromRow throws is logged and
            // skipped without advancing i, so its slot and any later unused slots stay null at the
            // end of the array.
            IndivInfo[] l = new IndivInfo[aDataTable.Rows.Count];
            int i = 0;
            foreach (DataRow aDataRow in aDataTable.Rows)
            {
                try
                {
                    IndivInfo anIndivInfo = new IndivInfo();
                    anIndivInfo.LoadFromRow(aDataRow);
                    l[i] = anIndivInfo;
                    i++;
                }
                catch (Exception aexception)
                {
                    QUAMERA.QUAMERAConsole.WriteLine(aexception.Message);
                }
            }
            return l;

        }

        /// <summary>
        /// Indexes the given individuals by badge string, skipping empty badges and keeping the
        /// first individual when two share one. It then scans every BADGE row and passes badge_num
        /// to addBadgeLu on the matching individual. Matching uses the integer's string form, so
        /// row badge 1234 matches Badge "1234" but not "01234", and 0 never matches.
        /// </summary>
        public static void loadBadgesLu(DataConnectionMIVENIX dataConnection, IndivInfo[] indivList)
        {
            SortedList badgeL = new SortedList();
            foreach (IndivInfo indiv in indivList)
            {
                if (indiv.Badge != String.Empty)
                {
                    if (!badgeL.ContainsKey(indiv.Badge))
                    {
                        badgeL.Add(indiv.Badge, indiv);
                    }
                }
            }
            DataTable aTable = dataConnection.Select("select * from BADGE");
            foreach (DataRow row in aTable.Rows)
            {
                int i = QUAMERA.QUAMERADataRow.getInt(row, "badge");
                String s = i.ToString();
                if (s!="0"&&badgeL.ContainsKey(s))
                {
                    ((IndivInfo)badgeL.GetByIndex(badgeL.IndexOfKey(s))).addBadgeLu(QUAMERA.QUAMERADataRow.getString(row, "badge_num"));
                }
            }
        }

        /// <summary>
        /// In the badge path, ident becomes Badge and is parsed as a long, which throws on
        /// non-numeric input and drops leading zeros ("00123" is queried as 123). With temporary
        /// badges active, it matches the main badge only when no temporary badge is active, or the
        /// temporary badge when one is. The id path parses ident as an int.
        /// </summary>
        public void LoadIndivInfos(DataConnectionMIVENIX dataConnection, String ident, Boolean isBadge, Boolean throxExceptionOnNotarif)
        {
            if (isBadge)
            {
                Badge = ident;
                if (CheckAccesGeneralParams.generalParams.badgeTempoActif)
                    LoadIndiv(dataConnection, 
                              getSQLClause(withMessage, true) + " where (i.badge=" + long.Parse(Badge).ToString() + " and (i.badge_tempo_actif = 0 or i.badge_tempo_actif is null)) or (i.badge_tempo_actif = 1 and i.badge_tempo = " + long.Parse(Badge).ToString() + ")", throxExceptionOnNotarif);
                else
                    LoadIndiv(dataConnection, getSQLClause(withMessage, true) + " where i.badge=" + long.Parse(Badge).ToString(), throxExceptionOnNotarif);

            }
            else
            {
                ID = int.Parse(ident);
                LoadIndiv(dataConnection, getSQLClause(withMessage, true) + " where i.id=" + ID, throxExceptionOnNotarif);
            }
        }

        /// <summary>
        /// Lookup by id, with the tarif check enabled.
        /// </summary>
        public void LoadIndivInfos(DataConnectionMIVENIX dataConnection, int indivID)
        {
            LoadIndivInfos(dataConnection, indivID.ToString(), false, true);
        }

        /// <summary>
        /// Lookup by badge, with the tarif check enabled.
        /// </summary>
        public void LoadIndivInfos(DataConnectionMIVENIX dataConnection, String v_badge)
        {
            LoadIndivInfos(dataConnection, v_badge, true, true);
        }        

        /// <summary>
        /// Only the first returned row is loaded. An empty result throws Badge_Inconnu, for id
        /// lookups as well as badge lookups. When the tarif check is on and the NOM maps to
        /// FB_PassageClient, a null REGIME or REGIMET throws Tarif_Indisponible, after this
        /// instance has already been filled from the row.
        /// </summary>
        private void LoadIndiv(DataConnectionMIVENIX dataConnection, string sql, Boolean throwExceptionOnNotarif)
        {
            DataTable aDataTable = dataConnection.Select(sql);
            if (aDataTable.Rows.Count > 0)
            {
                LoadFromRow(aDataTable.Rows[0]);
                if (throwExceptionOnNotarif)
                {
                    if (MIVENIX.Badge.badgeTechniqueFromNomIndividu(QUAMERA.QUAMERADataRow.getString(aDataTable.Rows[0],"NOM"))==BadgeFonction.FB_PassageClient)
                    {
                        if (aDataTable.Rows[0]["REGIME"] == System.DBNull.Value)
                        {
                            throw new AccesException(codeAcces.Tarif_Indisponible);
                        }
                        if (aDataTable.Rows[0]["REGIMET"] == System.DBNull.Value)
                        {
                            throw new AccesException(codeAcces.Tarif_Indisponible);
                        }
                    }
                }
            }
            else
            {
                throw new AccesException(codeAcces.Badge_Inconnu);
            }
        }

        /// <summary>
        /// ID is cast directly and must be a non-null int. Any other null column leaves its field
        /// unchanged. NomPrenom is NOM plus " " plus PRENOM, so "X" and "Y" give "X Y". divisionDes
        /// and message are appended with a leading space to their current values, so loading twice
        /// into the same instance accumulates them.
        /// </summary>
        public void LoadFromRow(DataRow r)
        {
            ID = (int)r["ID"];
            if (r["BADGE"] != System.DBNull.Value)
            {
                Badge = r["BADGE"].ToString();
            }
            if (r["STATUT"] != System.DBNull.Value)
            {
                // Only STATUT 1 marks a pupil; every other non-null value sets IsEleve to false.
                IsEleve = ((int)r["STATUT"] == 1);
            }
            if (r["REGIME"] != System.DBNull.Value)
            {
                regime = ((int)r["REGIME"]);
            }
            if (r["DIVISION"] != System.DBNull.Value)
            {
                division = ((int)r["DIVISION"]);
            }
            if (r["NOM"] != System.DBNull.Value)
            {
                NomPrenom = r["NOM"].ToString();
            }

            if (r["PRENOM"] != System.DBNull.Value)
            {
                NomPrenom += (" " + r["PRENOM"].ToString());
            }

            if (r["DIVISION_DES"] != System.DBNull.Value)
            {
                divisionDes += (" " + r["DIVISION_DES"].ToString());
            }

            // MESSAGES exists only in queries built with withMessage; blank or whitespace-only
            // messages are ignored.
            if (r.Table.Columns.Contains("MESSAGES") && r["MESSAGES"] != System.DBNull.Value && (r["MESSAGES"].ToString().Trim() != ""))
            {
                message += (" " + r["MESSAGES"].ToString());
            }

            // BADGE_TEMPO columns are selected only by getSQLClauseWithBadgeTempo, which is used
            // exactly when badgeTempoActif is true, so this test reads them only when they are
            // present. An active positive temporary badge replaces Badge with the one actually in
            // use.
            if ((CheckAccesGeneralParams.generalParams.badgeTempoActif)
                && (QUAMERA.QUAMERADataRow.getInt(r, "BADGE_TEMPO_ACTIF") == 1)
                && (QUAMERA.QUAMERADataRow.getInt(r, "BADGE_TEMPO") > 0))
            {
                Badge = QUAMERA.QUAMERADataRow.getInt(r, "BADGE_TEMPO").ToString();
            }
        }

        /// <summary>
        /// Delegates to the temporary-badge builder when that feature is active; otherwise it picks
        /// the column list with or without MESSAGES. The second flag only appends the regime and
        /// tarif left joins and adds no filter.
        /// </summary>
        private static string getSQLClause(Boolean withMessage, Boolean withRegimeAndTarifNotNull)
        {
            if (CheckAccesGeneralParams.generalParams.badgeTempoActif)
            {
                return getSQLClauseWithBadgeTempo(withMessage, withRegimeAndTarifNotNull);
            }
            string aSQlClause = "";
            if (withMessage)
                aSQlClause = IndivInfo.sqlClauseWithMessage;
            else
                aSQlClause = IndivInfo.sqlClause;
            if (withRegimeAndTarifNotNull)
                aSQlClause += IndivInfo.sqlClauseFromTarif;
            return aSQlClause;
        }

        /// <summary>
        /// Builds the SELECT with optional MESSAGES, then the BADGE_TEMPO and BADGE_TEMPO_ACTIF
        /// columns that LoadFromRow and the badge lookup need, then the FROM clause and the
        /// optional tarif joins.
        /// </summary>
        private static string getSQLClauseWithBadgeTempo(Boolean withMessage, Boolean withRegimeAndTarifNotNull)
        {
            string aSQlClause = "";
            if (withMessage)
                aSQlClause = "SELECT distinct i.ID, i.BADGE, i.NOM, i.PRENOM, i.STATUT, i.REGIME, t.REGIME as REGIMET, i.DIVISION, d.DESIGNATION as DIVISION_DES "+
                                         " ,i.MESSAGES" ;
            else
                aSQlClause =  IndivInfo.sqlClauseSelect;
            aSQlClause += " , BADGE_TEMPO, BADGE_TEMPO_ACTIF ";
            aSQlClause += IndivInfo.sqlClauseFrom;
            if (withRegimeAndTarifNotNull)
                aSQlClause += IndivInfo.sqlClauseFromTarif;
            return aSQlClause;
        }

        /// <summary>
        /// Uses a separate connection passed in by the caller and keys the photo on the loaded _ID.
        /// </summary>
        public void LoadPhoto(DataConnectionMIVENIX dataConnectionPhoto)
        {
            _photo = DataMIVENIXLoader.GetPhoto(dataConnectionPhoto, this._ID);
        }

        /// <summary>
        /// Replaces the message rather than appending to it. An ID of 0 skips the query, and any
        /// failure, including a missing row, leaves message unchanged.
        /// </summary>
        public void LoadMessage(DataConnectionMIVENIX dataConnection)
        {
            try
            {
                if (this.ID != 0)
                    this.message = dataConnection.SelectValue("select MESSAGES from INDIVIDU where ID=" + ID.ToString()).ToString();
            }
            catch
            {
            }
        }

    }

    /// <summary>
    /// One prestation with its service, discount flag, cafeteria archiving flag and daily passage
    /// cap.
    /// </summary>
    public class Prestation
    {
        public int id;
        public string designation;
        public Service service;
        public Boolean RemisePossible;
        /// <summary>
        /// Only meaningful for the cafeteria; archiverPassage returns true for every other service.
        /// </summary>
        private bool _archiverPassage;
        /// <summary>
        /// Filled from NB_PLACE; a value of 0 or less disables the daily cap check.
        /// </summary>
        public int nPassageMaxJour;
        public void SetArchiverPassage(bool value) {_archiverPassage = value;}
        public bool archiverPassage
        {
            get
            {
                if (service != Service.C_Cafeteria)
                {
                    return true;
                }
                return _archiverPassage;
            }
        }

        /// <summary>
        /// Runs only when restoUseMaxPass is on and a cap is set. It counts that day's passages for
        /// the service argument (not this.service) and this prestation, keeping those accepted or
        /// forced, and throws Droits_Epuises once the count reaches the cap. Example: with a cap of
        /// 2 and two counted passages, 2 &gt;= 2, so the next attempt is refused.
        /// </summary>
        public void checkNPassageMaxJour(DataConnectionMIVENIX dataConnection, Service service, DateTime jour)
        {
            if (CheckAccesGeneralParams.generalParams.restoUseMaxPass)
            {
                if (nPassageMaxJour > 0)
                {
                    var aNpassage = dataConnection.SelectInt("select count(*) from PASSAGE p where " + QUAMERA.QUAMERAFirebird.ToSQLJourCastEgal("p.jour", jour) + " and service = " + ((int)service).ToString() + " and p.prestation = " + this.id.ToString() + " and (p.refus = 0 or p.forced = 1) ");
                    if (aNpassage >= nPassageMaxJour)
                    {
                        throw new AccesException(codeAcces.Droits_Epuises, "Quota prestation/jour atteint");
                    }
                }
            }
                
        }

        /// <summary>
        /// Columns are read by position and must follow the SELECT order; NB_PLACE is read by name.
        /// When no row matches this.id, the fields keep their values.
        /// </summary>
        public void loadFromBase(DataConnectionMIVENIX dataConnection)
        {
            DataTable aTable = dataConnection.Select("select REMISE_PRINCIPE, designation, service, ARCHIVAGE_PASSAGE, NB_PLACE  from PRESTATION where id=" + this.id);
            if (aTable.Rows.Count > 0)
            {
                if (aTable.Rows[0][0] != System.DBNull.Value)
                {
                    this.RemisePossible = ((int)aTable.Rows[0][0] == 1);
                }
                if (aTable.Rows[0][1] != System.DBNull.Value)
                {
                    this.designation = aTable.Rows[0][1].ToString();
                }
                if (aTable.Rows[0][2] != System.DBNull.Value)
                {
                    this.service = (Service)((int)aTable.Rows[0][2]);
                }
                if (aTable.Rows[0][3] != System.DBNull.Value)
                {
                    this._archiverPassage = ((int)aTable.Rows[0][3] == 1);
                }
                this.nPassageMaxJour = QUAMERA.QUAMERADataRow.getInt( aTable.Rows[0], "NB_PLACE");
            }
        }

        /// <summary>
        /// Finds prestations whose regroupement-1 ACCES entry has an HEURE_ACCES range overlapping
        /// the midday repas: either the access starts inside [repas start, repas end), or it starts
        /// at or before the repas start and ends after it. Example: for a repas from 11:30 to
        /// 14:00, an access from 11:00 to 13:00 matches, one from 12:00 to 15:00 matches, and one
        /// from 14:00 to 15:00 does not. The filter on a.regroupement makes the left join behave
        /// like an inner join.
        /// </summary>
        public static int getPrestationOfRepasMidi(DataConnectionMIVENIX dataConnection, bool ExceptionIfMany)
        {
            DataTable aTable = dataConnection.Select("select p.ID as prestation "+
                                                     " from REPAS r, HEURE_ACCES h, PRESTATION p "+
                                                     " left join ACCES a on a.valeur = p.id " +
                                                     " where a.regroupement = 1 " +
                                                     " and h.acces = a.id " +
                                                     " and (((h.heure_debut >= r."+Repas.HeureDebutColumn+") and (h.heure_debut < r."+Repas.HeureFinColumn+"))" +
	                                                 "    or ((h.heure_debut <= r."+Repas.HeureDebutColumn+") and (h.heure_fin > r."+Repas.HeureDebutColumn+")))" +
                                                     " and r.ID = "+(int)Repas.RepasID.Midi+" and service = 1 order by p.id ");
            // Rows are ordered by p.id, so without the exception the lowest matching id is
            // returned. No match returns 0.
            if (aTable.Rows.Count > 1)
            {
                if (ExceptionIfMany)
                {
                    throw new Exception("Plusieurs prestation correspondent au repas de midi");
                }
                else
                {
                    return (int)(aTable.Rows[0][0]);
                }
            }
            else if (aTable.Rows.Count == 1)
            {
                return (int)(aTable.Rows[0][0]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same overlap search for any repas id. Several matches throw Tarif_Indisponible or return
        /// the lowest id; no match returns 0.
        /// </summary>
        public static int getPrestationOfRepas(DataConnectionMIVENIX dataConnection, int repas, bool ExceptionIfMany)
        {
            DataTable aTable = dataConnection.Select("select p.ID as prestation " +
                                                     " from REPAS r, HEURE_ACCES h, PRESTATION p " +
                                                     " left join ACCES a on a.valeur = p.id " +
                                                     " where a.regroupement = 1 " +
                                                     " and h.acces = a.id " +
                                                     " and (((h.heure_debut >= r." + Repas.HeureDebutColumn + ") and (h.heure_debut < r." + Repas.HeureFinColumn + "))" +
                                                     "    or ((h.heure_debut <= r." + Repas.HeureDebutColumn + ") and (h.heure_fin > r." + Repas.HeureDebutColumn + ")))" +
                                                     " and r.ID = " + repas.ToString() + " and service = 1 order by p.id ");
            if (aTable.Rows.Count > 1)
            {
                if (ExceptionIfMany)
                {
                    throw new AccesException(codeAcces.Tarif_Indisponible, "Plusieurs prestation correspondent au repas de midi");
                }
                else
                {
                    return (int)(aTable.Rows[0][0]);
                }
            }
            else if (aTable.Rows.Count == 1)
            {
                return (int)(aTable.Rows[0][0]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Like getPrestationOfRepasMidi, but limited to prestations that appear in RESA_JOURS.
        /// Each row is a distinct (prestation, lecteur) pair. With several rows, the rows for the
        /// given lecteur are preferred. Example: rows (5, lecteur 1) and (7, lecteur 2) with
        /// lecteur 2 return 7. With lecteur 3 nothing matches, so all rows are kept and the
        /// many-result rule applies.
        /// </summary>
        public static int getPrestationOfRepasMidi_IfExistsIn_ResaJours(DataConnectionMIVENIX dataConnection, int lecteur, bool ExceptionIfMany)
        {
            DataTable aTable = dataConnection.Select( " select distinct " +
                                                      "  p.ID , rj.lecteur as lecteur" +
                                                      " from " +
                                                      "  prestation p " +
                                                      "  join RESA_JOURS rj on rj.prestation = p.id" +
                                                      " join acces a on a.regroupement = 1 " +
                                                      "  and  a.valeur = p.id " +
                                                      "  join HEURE_ACCES h on h.acces = a.id " +
                                                      "  join repas r " +
                                                      "  on (((h."+HeureAcces.heureDebut+" >= r." + Repas.HeureDebutColumn + ") and (h." + HeureAcces.heureDebut + " < r." + Repas.HeureFinColumn + "))" +
                                                      "    or ((h." + HeureAcces.heureDebut + " <= r." + Repas.HeureDebutColumn + ") and (h." + HeureAcces.heureFin + " > r." + Repas.HeureDebutColumn + "))) " +
                                                      " where r.id = " + ((int)Repas.RepasID.Midi).ToString() + " and p.service = 1");
            if (aTable.Rows.Count > 1)
            {
                var rr = aTable.Select(" lecteur = " + lecteur.ToString());
                if (rr.Length == 0)
                {
                    // A filter that is always true returns every row of the table, so the search
                    // falls back to all candidates.
                    rr = aTable.Select(" 1 = 1 ");
                }
                if (rr.Length == 0)
                {
                    return 0;
                }
                else
                    if (rr.Length == 1)
                {
                    return (int)(rr[0][0]);
                }
                else
                    if ((rr.Length > 1))
                {
                    {
                        // The query has no ORDER BY, so "first" here means the first row in the
                        // order the database returned.
                        if (ExceptionIfMany)
                        {
                            throw new AccesException(codeAcces.Tarif_Indisponible, "Plusieurs prestation correspondent au repas de midi avec réservation");
                        }
                        else
                        {
                            return (int)(rr[0][0]);
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }
            else if (aTable.Rows.Count == 1)
            {
                return (int)(aTable.Rows[0][0]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reverse lookup using the same overlap rule: the repas whose window meets this
        /// prestation's access hours. A prestation of 0 or less returns 0 without querying.
        /// </summary>
        public static int getRepasOfPrestation(DataConnectionMIVENIX dataConnection, int prestation)
        {
            if (prestation > 0)
                return dataConnection.SelectInt(" select r.ID as repas "+
                                                     " from REPAS r, HEURE_ACCES h, PRESTATION p "+
                                                     " left join ACCES a on a.valeur = p.id " +
                                                     " where a.regroupement = 1 " +
                                                     " and h.acces = a.id " +
                                                     " and (((h.heure_debut >= r."+Repas.HeureDebutColumn+") and (h.heure_debut < r."+Repas.HeureFinColumn+"))" +
	                                                 "    or ((h.heure_debut <= r."+Repas.HeureDebutColumn+") and (h.heure_fin > r."+Repas.HeureDebutColumn+")))" +
                                                     " and p.ID = "+prestation.ToString()+ " and service = 1");
            return 0;
        }



        /// <summary>
        /// Reads columns by name; a null id leaves id at 0. _archiverPassage is not set, so list
        /// results report archiverPassage false for cafeteria prestations.
        /// </summary>
        private static Prestation prestationFromRow(DataRow row)
        {
            Prestation p = new Prestation();
            if (row["id"] != System.DBNull.Value)
            {
                p.id = (int)row["id"];
            }
            p.RemisePossible = QUAMERA.QUAMERADataRow.getInt(row, "REMISE_PRINCIPE") == 1;
            p.designation = QUAMERA.QUAMERADataRow.getString(row, "designation");
            p.service = (Service)QUAMERA.QUAMERADataRow.getInt(row, "Service");
            p.nPassageMaxJour = QUAMERA.QUAMERADataRow.getInt(row, "NB_PLACE");
            return p;
        }

        /// <summary>
        /// Lists midday-service prestations for a repas on the given date. The weekday is turned
        /// into an enum name, uppercased and used directly as an ACCES column, so only access
        /// entries open that day count. The names of that enum's members must therefore match ACCES
        /// column names.
        /// </summary>
        public static System.Collections.Generic.List<Prestation> getPrestationListOfRepas(DataConnectionMIVENIX dataConnection, DateTime jour, int repas)
        {
            string aDay = ((JourSemaine_DDD_fr_Lundi1)QUAMERA.QUAMERADateTime.DayOfWeek_Lundi1(jour)).ToString().ToUpper();
            System.Collections.Generic.List<Prestation> aListOfPrestation= new System.Collections.Generic.List<Prestation>();
            foreach (DataRow aRow in dataConnection.Select(" select distinct " +
                                                     "  p.ID , p.designation,  p.REMISE_PRINCIPE, p.service, p.NB_PLACE " +
                                                     " from " +
                                                     "  PRESTATION p " +
                                                     " join acces a on a.regroupement = 1 " +
                                                     "  and  a.valeur = p.id " +
                                                     "  and a." + aDay + " = 1 " +
                                                      "  join HEURE_ACCES h on h.acces = a.id " +
                                                      "  join repas r " +
                                                      "  on (((h." + HeureAcces.heureDebut + " >= r." + Repas.HeureDebutColumn + ") and (h." + HeureAcces.heureDebut + " < r." + Repas.HeureFinColumn + "))" +
                                                      "    or ((h." + HeureAcces.heureDebut + " <= r." + Repas.HeureDebutColumn + ") and (h." + HeureAcces.heureFin + " > r." + Repas.HeureDebutColumn + "))) " +
                                                     " where r.id = " + repas + " and p.service = 1").Rows)
            {
                aListOfPrestation.Add(prestationFromRow(aRow));
            }
            return aListOfPrestation;
        }

        /// <summary>
        /// Adds a join on tarif and individu so that only prestations priced for the individual's
        /// regime remain. A repas of 0 defaults to midday.
        /// </summary>
        public static System.Collections.Generic.List<Prestation> getPrestationListOfRepas_WithTarifIndividu(DataConnectionMIVENIX dataConnection, DateTime jour, int repas, int individu)
        {
            string aDay = ((JourSemaine_DDD_fr_Lundi1)QUAMERA.QUAMERADateTime.DayOfWeek_Lundi1(jour)).ToString().ToUpper();
            if (repas==0)
            {
                repas = (int)Repas.RepasID.Midi;
            }
            System.Collections.Generic.List<Prestation> aListOfPrestation = new System.Collections.Generic.List<Prestation>();
            foreach (DataRow aRow in dataConnection.Select(" select distinct " +
                                                     "  p.ID  , p.designation,  p.REMISE_PRINCIPE , p.service, p.NB_PLACE " +
                                                     " from " +
                                                     "  PRESTATION p " +
                                                     " join tarif t on t.PRESTATION = p.id " +
                                                     " join individu i on t.REGIME = i.REGIME and i.id = " + individu.ToString() +
                                                     " join acces a on a.regroupement = 1 " +
                                                     "  and  a.valeur = p.id " +
                                                     "  and a." + aDay + " = 1 " +
                                                      "  join HEURE_ACCES h on h.acces = a.id " +
                                                      "  join repas r " +
                                                      "  on (((h." + HeureAcces.heureDebut + " >= r." + Repas.HeureDebutColumn + ") and (h." + HeureAcces.heureDebut + " < r." + Repas.HeureFinColumn + "))" +
                                                      "    or ((h." + HeureAcces.heureDebut + " <= r." + Repas.HeureDebutColumn + ") and (h." + HeureAcces.heureFin + " > r." + Repas.HeureDebutColumn + "))) " +
                                                     " where r.id = " + repas + " and p.service = 1").Rows)
            {

                
                aListOfPrestation.Add(prestationFromRow(aRow));
            }
            return aListOfPrestation;
        }
        /// <summary>
        /// Same as the tarif-filtered list but without the weekday column, so it returns
        /// prestations open on any day of the week. A repas of 0 defaults to midday.
        /// </summary>
        public static System.Collections.Generic.List<Prestation> getPrestationListOfRepas_WithTarifIndividuSemaine(DataConnectionMIVENIX dataConnection,  int repas, int individu)
        {
            if (repas == 0)
            {
                repas = (int)Repas.RepasID.Midi;
            }
            System.Collections.Generic.List<Prestation> aListOfPrestation = new System.Collections.Generic.List<Prestation>();
            foreach (DataRow aRow in dataConnection.Select(" select distinct " +
                                                     "  p.ID  , p.designation,  p.REMISE_PRINCIPE , p.service, p.NB_PLACE " +
                                                     " from " +
                                                     "  PRESTATION p " +
                                                     " join tarif t on t.PRESTATION = p.id " +
                                                     " join individu i on t.REGIME = i.REGIME and i.id = " + individu.ToString() +
                                                     " join acces a on a.regroupement = 1 " +
                                                     "  and  a.valeur = p.id " +
                                                     "  join HEURE_ACCES h on h.acces = a.id " +
                                                     "  join repas r " +
                                                     "  on (((h." + HeureAcces.heureDebut + " >= r." + Repas.HeureDebutColumn + ") and (h." + HeureAcces.heureDebut + " < r." + Repas.HeureFinColumn + "))" +
                                                     "    or ((h." + HeureAcces.heureDebut + " <= r." + Repas.HeureDebutColumn + ") and (h." + HeureAcces.heureFin + " > r." + Repas.HeureDebutColumn + "))) " +
                                                      " where r.id = " + repas + " and p.service = 1").Rows)
            {


                aListOfPrestation.Add(prestationFromRow(aRow));
            }
            return aListOfPrestation;
        }

    }
}
