/*
 * Manages "badge oublié" access. It reads its settings once, when createBadgeOubliControl builds
 * the shared instance, then checks and counts uses for each individual in each period.
 * createBadgeOubliTicket checks the quota, stores a BADGE_OUBLI_PASSAGE row with no passage time
 * and bumps the individual's counter. BadgeOubli_getIndividu later resolves a read ticket to its
 * individual and refuses it once BadgeOubli_SetPassage has stamped the passage time.
 * checkBadgeOubli covers the badge-plus-password path, and insertNewPassageBadgeOubli records that
 * use against the same counter, whose lookups all filter through badgeOubli_SQLWhere.
 */
using System;
using System.Data;
using QUAMERA;


namespace MIVENIX
{
    public class BadgeOubliControl : DataConnectedMIVENIX
    {
        /// <summary>
        /// Set only by createBadgeOubliControl; until then it is null, so singleton also returns
        /// null.
        /// </summary>
        private static BadgeOubliControl _singleton;

        /// <summary>
        /// True only when the query built by fieldExistsInTable_sql for INDIVIDU in
        /// BADGE_OUBLI_PASSAGE returns a positive count; it stays false if that query fails.
        /// </summary>
        private bool    _active = false;
        private bool    _useBadgeOubliTicket = false;
        private bool    _noLimitTicket = false;
        private bool    _limitOnMois = false;

        const string _passAdmindefaut =  "<admin-password>";
        private string  _passAdmin = _passAdmindefaut;

        protected BadgeOubliControl(DataConnectionMIVENIX v_dataConnection):base(v_dataConnection)
        {
            // Each setting is read in its own try block, so a missing table or column leaves just
            // that flag at its default instead of aborting construction.
            try
            {
                _active = _dataConnection.SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("BADGE_OUBLI_PASSAGE", "INDIVIDU")) > 0;
            }
            catch {}

            // Ticket use is probed only when the feature is active, and it turns on as soon as
            // BADGE_OUBLI_PASSAGE holds at least one row.
            if (_active)
            {
                try
                {
                    _useBadgeOubliTicket =  _dataConnection.SelectInt("select count(*) as N from BADGE_OUBLI_PASSAGE") > 0;
                }
                catch {}
            }

            try
            {
                // Exactly 1 selects monthly limits; any other value keeps limits per trimester.
                _limitOnMois = _dataConnection.SelectInt("select BADGE_OUBLI_MOIS from PARAMETRES_GENERAUX") == 1;
            }
            catch { }

            try
            {
                _noLimitTicket = _dataConnection.SelectInt("select BADGE_OUBLI_NOLIMIT_TICKET from PARAMETRES_GENERAUX") == 1;
            }
            catch { }

            try
            {
                // If this read fails, the constant default assigned at declaration stays in place.
                _passAdmin = _dataConnection.SelectString("select PASS_ADMIN from BADGE_OUBLI_PARAMS");
            }
            catch { }


            System.Threading.Thread.Sleep(1);

        }

        public static BadgeOubliControl singleton
        {
            get{ return _singleton;}
        }
        
        /// <summary>
        /// The first call wins: later calls keep the existing instance and ignore their connection
        /// argument.
        /// </summary>
        public static void createBadgeOubliControl(DataConnectionMIVENIX v_dataConnection)
        {
            if (_singleton == null)
            {
                _singleton = new BadgeOubliControl(v_dataConnection);
            }
        }

        public bool active { get { return _active; } }
        public bool useBadgeOubliTicket { get { return _useBadgeOubliTicket; } }
        public bool noLimitTicket { get { return _noLimitTicket; } }
        public bool limitOnMois { get { return _limitOnMois; } }
        public string passAdmin { get { return _passAdmin; } }

        /// <summary>
        /// Returns the individual of the first ticket row whose badge matches, or 0 when none
        /// matches. A row that already has a passage time raises Badge_Usage, which is rethrown to
        /// the caller; any other error is logged and turned into 0.
        /// </summary>
        public int BadgeOubli_getIndividu(DataConnectionMIVENIX dataconnection, string v_badgeLu)
        {
            try
            {
                int individuID = 0;

                DataTable individuInfo = dataconnection.Select("select b.num, i.badge, b.individu, b.JOURHEURE_PASSAGE  from BADGE_OUBLI_PASSAGE B join INDIVIDU i on i.id = b.individu where b.badge = " + QUAMERAFirebird.quotedStr(v_badgeLu) );
                if (individuInfo != null && individuInfo.Rows.Count > 0)
                {
                    DataRow t_dataRow = individuInfo.Rows[0];

                    individuID = (int)t_dataRow["individu"];
                    if (t_dataRow["JOURHEURE_PASSAGE"] != DBNull.Value)
                        throw new AccesException(codeAcces.Badge_Usage);
                }


                return individuID;
            }
            catch (AccesException)
            {
                throw;
            }
            catch (Exception ex)
            { 
                QUAMERAConsole.WriteLine(ex.Message, QUAMERAConsole.LogLevel.Error); 
             return 0; 
            }
        }
        /// <summary>
        /// Stamps the ticket as used, so later BadgeOubli_getIndividu calls on it throw
        /// Badge_Usage; a failed update is only logged.
        /// </summary>
        public void BadgeOubli_SetPassage(DataConnectionMIVENIX dataconnection, string v_badgeLu)
        {
            try
            {
                dataconnection.Exec("update BADGE_OUBLI_PASSAGE set JOURHEURE_PASSAGE = CURRENT_TIMESTAMP where badge =" + QUAMERAFirebird.quotedStr(v_badgeLu));
            }
            catch (Exception ex)
            {
                QUAMERAConsole.WriteLine("Erreur MAJ BADGE_OUBLI_PASSAGE " + ex.Message);
            }
        }
        /// <summary>
        /// Uses the instance's own connection and looks the ticket up only when Badge.isbadgeOubli
        /// accepts the read string; otherwise it returns 0 without a query.
        /// </summary>
        public int BadgeOubli_getIndividu(string badgeLu)
        {
            string badge;
            int i, j;
            if (Badge.isbadgeOubli(badgeLu, out badge, out i, out j))
            {
                return BadgeOubli_getIndividu(this.getDataConnection(), badgeLu);
            }
            return 0;
        }

        /// <summary>
        /// Builds the filter for the individual's counter row. With monthly limits, TRIMESTRE is
        /// compared to the current month number, e.g. 7 in July; otherwise it is compared to
        /// TRIMESTRECOURANT. The year always comes from ANNEECOURANTE.
        /// </summary>
        private string badgeOubli_SQLWhere(int individuID)
        {
            string mois = "";
            if (_limitOnMois) //limit sur le mois
                mois = DateTime.Now.Month.ToString();
            else //limit sur le trimestre courant
                mois = "(select TRIMESTRECOURANT from PARAMETRES_GENERAUX)";

            return "where INDIVIDU=" + individuID + " and TRIMESTRE =  " + mois + " and ANNEE = (select ANNEECOURANTE from PARAMETRES_GENERAUX)";
        }
        
        /// <summary>
        /// Signals refusal by throwing an AccesException and returns normally when use is allowed.
        /// It does not increment the counter; insertNewPassageBadgeOubli does that.
        /// </summary>
        public void checkBadgeOubli(string badge, string pass, int userID)
        {
            // An explicit userID takes priority over the badge lookup; with neither, the
            // individual stays 0 and Badge_Inconnu is thrown.
            int t_individu = 0;
            if (userID != 0)
                t_individu = userID;
            else if (badge != null && badge != String.Empty)
                t_individu = _dataConnection.SelectInt("select ID from individu where badge=" + QUAMERAFirebird.quotedStr(badge));

            if (t_individu == 0)
                throw new AccesException(codeAcces.Badge_Inconnu);

            // The admin password skips the per-individual comparison; otherwise a null stored
            // BADGE_OUBLI_PASS refuses any password.
            if (pass != _passAdmin)//le pass admin marche partout)
            {
                //Verif du le pass passé et celui de l'individu
                object t_solde = _dataConnection.SelectValue("select BADGE_OUBLI_PASS from individu where id=" + t_individu.ToString());
                if (t_solde == null || t_solde.ToString() != pass)
                {
                    throw new AccesException(codeAcces.PasseNonValide, "");
                }
            }


            //Limite d'utilisation du badge oublie dans le mois => calculé à partir du mois ou du trim == on aurait pu mettre année aussi
            int t_BadgeoubliN = 0;
            DataTable dt = _dataConnection.Select("select i.BADGE_OUBLI_N_MAX as max_Individu, r.BADGE_OUBLI_N_MAX as max_regime from INDIVIDU i left join REGIME r on i.REGIME=r.ID where i.id=" + t_individu.ToString());
            // The individual's limit wins whenever it is not null, even when it is 0, so an
            // individual value of 0 refuses without consulting the regime limit.
            if (dt.Rows[0][0] != DBNull.Value)
            {
                t_BadgeoubliN = (int)dt.Rows[0][0];
            }
            else if (dt.Rows[0][1] != DBNull.Value)
            {
                t_BadgeoubliN = (int)dt.Rows[0][1];
            }
            if (t_BadgeoubliN == 0)
                throw new AccesException(codeAcces.Refus_Autorisation);


            //combien j'ai déjà d'utilisation
            if (_dataConnection.SelectInt("select NPASSAGE from BADGE_OUBLI_INDIVIDU " + badgeOubli_SQLWhere(t_individu)) >= t_BadgeoubliN)
            {
                // Thrown once uses reach the limit: with a limit of 3, a stored NPASSAGE of 3
                // refuses.
                throw new AccesException(codeAcces.NBadgeOubli);
            }
        }

        /// <summary>
        /// Records one use for the individual, and individu 0 is ignored. The counter row is
        /// created with a count of 1 on the first use in the period and incremented afterwards;
        /// then the passage row is flagged, and any failure of that last update is ignored.
        /// </summary>
        public void insertNewPassageBadgeOubli(int individu, long IdPassage)
        {
            if(individu == 0)
                return;

            string sql_q = "";

            string mois = "";
            if (_limitOnMois) //limit sur le mois
                mois = DateTime.Now.Month.ToString();
            else //limit sur le trimestre courant
                mois = "(select TRIMESTRECOURANT from PARAMETRES_GENERAUX)";



            //Verifier que la la ligne existe déjà
            if (this.getDataConnection().SelectInt("select count(*) from BADGE_OUBLI_INDIVIDU " + badgeOubli_SQLWhere(individu)) == 0)
            {
                // Values are positional: individual, period (month number or trimester subquery),
                // current year, and a count of 1.
                sql_q = "insert into BADGE_OUBLI_INDIVIDU values (" + individu + "," + mois + ",(select ANNEECOURANTE from PARAMETRES_GENERAUX),1)";
            }
            else
            {
                sql_q = "update BADGE_OUBLI_INDIVIDU set NPASSAGE = NPASSAGE+1 " + badgeOubli_SQLWhere(individu);
            }
            this.getDataConnection().Exec(sql_q);

            try
            {
                this.getDataConnection().Exec("update PASSAGE set BADGE_OUBLI=1, MESSAGES = 'Badge oublié' where id=" + IdPassage);
            }
            catch
            { }
        }

        /// <summary>
        /// Draws the next BADGE_OUBLI_PASSAGE generator value and derives the ticket string from it
        /// and the individual's badge via Badge.badgeOubliNumToBadgeLu. The ticket is stored with
        /// JOURHEURE_PASSAGE left empty, so it stays usable until stamped.
        /// </summary>
        private string insertbadgeOubliPassage(int individu)
        {
            int num = this.getDataConnection().SelectInt("select gen_id(BADGE_OUBLI_PASSAGE,1) from rdb$database");
            int badge = this.getDataConnection().SelectInt("select badge from individu where id = " + individu);

            string badgeLu = Badge.badgeOubliNumToBadgeLu(num, badge);
            this.getDataConnection().Exec("insert into BADGE_OUBLI_PASSAGE (num,individu,badge,JOURHEURE_CREATE, N_TICKET_PRINTED)  values (" + num + "," + individu + "," + DMISQLFormat.toSQL(badgeLu) + ",CURRENT_TIMESTAMP,1)");

            return badgeLu;
        }

        /// <summary>
        /// Unless noLimitTicket is set, enforces the same quota as checkBadgeOubli. It then creates
        /// the ticket and counts it at once, so issuing a ticket consumes one use.
        /// </summary>
        public string createBadgeOubliTicket(int individu)
        {
            //Limite d'utilisation du badge oublie dans le mois
            int t_BadgeoubliN = 0;
            if (!this.noLimitTicket)
            {
                DataTable dt = getDataConnection().Select("select i.BADGE_OUBLI_N_MAX as max_Individu, r.BADGE_OUBLI_N_MAX as max_regime  from INDIVIDU i left join REGIME r on i.REGIME=r.ID where i.id=" + individu.ToString());
                DataRow t_dataRow = null;
                // When no INDIVIDU row matches, the else branch refuses the same way as a missing
                // limit.
                if (dt.Rows.Count > 0)
                {
                    t_dataRow = dt.Rows[0];
                    // récupération des badges d'oubli autorisés pour l'individu
                    t_BadgeoubliN = QUAMERADataRow.getInt(t_dataRow, "max_Individu");
                    // Unlike checkBadgeOubli, an individual limit read as 0 falls back to the
                    // regime limit; when both are 0, the request is refused.
                    if (t_BadgeoubliN == 0)
                        t_BadgeoubliN = QUAMERADataRow.getInt(t_dataRow, "max_regime");

                    if (t_BadgeoubliN == 0)
                        throw new AccesException(codeAcces.Refus_Autorisation, "Badge oublié non autorisé");

                    // récupération du nombre de badges d'oubli utilisés
                    if (this.getDataConnection().SelectInt("select NPASSAGE from BADGE_OUBLI_INDIVIDU " + badgeOubli_SQLWhere(individu)) >= t_BadgeoubliN)
                        throw new AccesException(codeAcces.NBadgeOubli, "Vous avez atteint votre quota de 'Badge oublié'");
                }
                else
                    throw new AccesException(codeAcces.Refus_Autorisation, "Badge oublié non autorisé");
            }

            string t_badgeLu = insertbadgeOubliPassage(individu);

            this.update_BADGE_OUBLI_INDIVIDU(individu);
          
            return t_badgeLu;
        }
        /// <summary>
        /// Same insert-or-increment as insertNewPassageBadgeOubli, except that the trimester is
        /// read into a number before the insert is built instead of being embedded as a subquery.
        /// </summary>
        private void update_BADGE_OUBLI_INDIVIDU(int individu)
        {
            //Limite d'utilisation du badge oublie dans le mois
            string sql_q = "";

            string mois="";
            if (_limitOnMois) //limit sur le mois
                mois = DateTime.Now.Month.ToString();
            else //limit sur le trimestre courant
                mois = this.getDataConnection().SelectInt("select TRIMESTRECOURANT from PARAMETRES_GENERAUX").ToString();



            //Verifier que la la ligne existe déjà
            if (this.getDataConnection().SelectInt("select count(*) from BADGE_OUBLI_INDIVIDU " + badgeOubli_SQLWhere(individu)) == 0)
            {
                sql_q = "insert into BADGE_OUBLI_INDIVIDU values (" + individu + "," + mois + ",(select ANNEECOURANTE from PARAMETRES_GENERAUX),1)";
            }
            else
            {
                sql_q = "update BADGE_OUBLI_INDIVIDU set NPASSAGE = NPASSAGE+1 " + badgeOubli_SQLWhere(individu);
            }
            this.getDataConnection().Exec(sql_q);
        }

    }
}
