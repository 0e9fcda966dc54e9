/*
 * Holds the badge configuration that Badge reads through its static badgeParams: accepted site
 * IDs, the global badge model, number ranges mapped to models, and boolean flags. loadFromBase
 * fills it from the SITES, PARAM_BADGES, MODELEBADGE_FOR_BADGES and BADGE_OUBLI_PASSAGE tables and
 * keeps defaults where columns are missing or queries fail. saveToTableBadgePARAMS writes the
 * flags back and replaces the site list. Badge consults getModeleBadgeFromRange and haveBadgeSytel
 * to recognise SYTEL readings.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace MIVENIX
{
    public class BadgeParams
    {

        #region Champs

        /// <summary>
        /// Inclusive number range from debut to fin assigned to one model; a database null leaves
        /// the bound at 0 or the model at its default value.
        /// </summary>
        private struct BadgeModeleRange
        {
            public int debut;
            public int fin;
            public ModeleBadge modele;
        }

        #endregion

        #region Propriétés

        /// <summary>
        /// Global model from PARAM_BADGES; it stays ModeleUnknown when the row or column is
        /// missing.
        /// </summary>
        public ModeleBadge modelebadge = ModeleBadge.ModeleUnknown;

        private List<BadgeModeleRange> badgeModeleRangeList = new List<BadgeModeleRange>();

        /// <summary>
        /// Accepted site codes; null until LoadSiteID runs, and an empty array makes ValidSiteID
        /// accept every site.
        /// </summary>
        public int[] sitesID;

        /// <summary>
        /// Selects the proxToQUAMERA layout that drops the first four characters and pads to 12.
        /// </summary>
        public bool prox_badge_5_chiffres = false;

        public bool useBadgeOubliTicket = false;

        /// <summary>
        /// When false, checkbadge rejects non-technical badges on site 0.
        /// </summary>
        public bool autoriser_site_0 = false;

        /// <summary>
        /// When true, unencrypted client barcodes are rejected; proxCrypted_only does the same for
        /// proximity readings.
        /// </summary>
        public bool codeBarreCrypted_only = false;

        public bool proxCrypted_only = false;

        /// <summary>
        /// When true, non-prox readings must end with a valid check digit.
        /// </summary>
        public bool controler_modulo=false;


        #endregion

        
        /// <summary>
        /// LoadSiteID runs outside any try, so a failing SITES query propagates. Each later block
        /// swallows its own errors and keeps whatever it had already set. Only the first
        /// PARAM_BADGES row is read; each column applies only if present and not null, and a flag
        /// is true when its int equals 1. A non-int value throws and skips the rest of that block.
        /// </summary>
        public void loadFromBase(QUAMERA.DMISQLInterface dataconnection)
        {
            LoadSiteID(dataconnection.Select("select ID from SITES"));

            try
            {
                DataTable dt = dataconnection.Select("select * from PARAM_BADGES");
                // Reset before reading, so a missing row or column leaves ModeleUnknown rather
                // than an earlier value.
                modelebadge = ModeleBadge.ModeleUnknown;
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    if (dt.Columns.Contains("MODELE_BADGE") && ! dr.IsNull("MODELE_BADGE"))
                    {
                        modelebadge=(ModeleBadge)(int)dr["MODELE_BADGE"];
                    }
                    if (dt.Columns.Contains("PROX_BADGE_5_CHIFFRES") && ! dr.IsNull("PROX_BADGE_5_CHIFFRES"))
                    {
                        prox_badge_5_chiffres = (int)dr["PROX_BADGE_5_CHIFFRES"] == 1;
                    }
                    if (dt.Columns.Contains("autoriser_site_0") && !dr.IsNull("autoriser_site_0"))
                    {
                        autoriser_site_0 = (int)dr["autoriser_site_0"] == 1;
                    }
                    if (dt.Columns.Contains("codeBarreCrypted_only") && !dr.IsNull("codeBarreCrypted_only"))
                    {
                        codeBarreCrypted_only = (int)dr["codeBarreCrypted_only"] == 1;
                    }
                    if (dt.Columns.Contains("proxCrypted_only") && !dr.IsNull("proxCrypted_only"))
                    {
                        proxCrypted_only = (int)dr["proxCrypted_only"] == 1;
                    }
                    if (dt.Columns.Contains("controler_modulo") && !dr.IsNull("controler_modulo"))
                    {
                        controler_modulo = (int)dr["controler_modulo"] == 1;
                    }
                    if (dt.Columns.Contains("noCheckBadgeValidOnTouchPanel") && !dr.IsNull("noCheckBadgeValidOnTouchPanel"))
                    {
                        _noCheckBadgeValidOnTouchPanel = (int)dr["noCheckBadgeValidOnTouchPanel"] == 1;
                    }
                }
            }
            catch{}

            // SYTEL support is on when the global model is SYTEL or any range row names the SYTEL
            // model.
            _haveBadgeSytel = this.modelebadge == ModeleBadge.ModeleSYTEL;
            try
            {
                if (! _haveBadgeSytel)
                {
                    _haveBadgeSytel = dataconnection.SelectInt("select count(*) as N from MODELEBADGE_FOR_BADGES where MODELEBADGE = "+((int)ModeleBadge.ModeleSYTEL).ToString())>0;
                }
                _haveModeleBadgeRange=dataconnection.SelectInt("select count(*) as N from MODELEBADGE_FOR_BADGES") > 0;
            }
            catch{}

            try
            {
                // Rows are appended without clearing the list, and getModeleBadgeFromRange takes
                // the first match, so earlier rows win on overlap.
                DataTable dt = dataconnection.Select("select * from MODELEBADGE_FOR_BADGES");
                foreach (DataRow dr in dt.Rows)
                {
                    BadgeModeleRange bmr = new BadgeModeleRange();
                    if (dr["badge_debut"] != System.DBNull.Value)
                    {
                        bmr.debut=(int)dr["badge_debut"];
                    }
                    if (dr["badge_fin"] != System.DBNull.Value)
                    {
                        bmr.fin=(int)dr["badge_fin"];
                    }
                    if (dr["modelebadge"] != System.DBNull.Value)
                    {
                        bmr.modele=(ModeleBadge)(int)dr["modelebadge"];
                    }
                    this.badgeModeleRangeList.Add(bmr);
                }
            }
            catch{}

            try
            {
                useBadgeOubliTicket = dataconnection.SelectInt("select count(*) as N from BADGE_OUBLI_PASSAGE") > 0;
            }
            catch { }

        }


        /// <summary>
        /// The update has no WHERE clause and so sets every PARAM_BADGES row, storing flags as ints
        /// from boolToInt. SITES is then emptied and refilled from sitesID.
        /// </summary>
        public void saveToTableBadgePARAMS(QUAMERA.DMISQLInterface dataconnection)
        {
            string updateString = "update PARAM_BADGES set MODELE_BADGE = " + ((int)this.modelebadge).ToString()
                + ", noCheckBadgeValidOnTouchPanel = " + QUAMERA.QUAMERAConvert.boolToInt(this._noCheckBadgeValidOnTouchPanel).ToString()
                + ", prox_badge_5_chiffres = " + QUAMERA.QUAMERAConvert.boolToInt(this.prox_badge_5_chiffres).ToString()
                + ", proxCrypted_only = " + QUAMERA.QUAMERAConvert.boolToInt(this.proxCrypted_only).ToString()
                + ", autoriser_site_0 = " + QUAMERA.QUAMERAConvert.boolToInt(this.autoriser_site_0).ToString()
                + ", codeBarreCrypted_only = " + QUAMERA.QUAMERAConvert.boolToInt(this.codeBarreCrypted_only).ToString()
                + ", controler_modulo = " + QUAMERA.QUAMERAConvert.boolToInt(this.controler_modulo).ToString();
            dataconnection.Exec(updateString);

            dataconnection.Exec("delete from SITES");
            foreach (int site in this.sitesID)
            {
                dataconnection.Exec("insert into SITES (ID) values (" + site.ToString() + ")");
            }
        }
            
        /// <summary>
        /// Linear scan with inclusive bounds that returns the model of the first matching range,
        /// else ModeleUnknown; a range of 100 to 199 matches 100, 150 and 199.
        /// </summary>
        public ModeleBadge getModeleBadgeFromRange(int badgeNum)
        {
            foreach (BadgeModeleRange bmr in this.badgeModeleRangeList)
            {
                if (badgeNum >= bmr.debut && badgeNum <= bmr.fin)
                {
                    return bmr.modele;
                }
            }
            return ModeleBadge.ModeleUnknown;
        }

        /// <summary>
        /// The array is sized to the row count, and a first-column value that does not parse
        /// becomes site 0 at that index instead of being skipped.
        /// </summary>
        public void LoadSiteID(DataTable ListID)
        {
            sitesID = new int[ListID.Rows.Count];
            for (int i = 0; i < ListID.Rows.Count; i++)
            {
                try
                {
                    sitesID[i] = int.Parse(ListID.Rows[i][0].ToString());
                }
                catch { sitesID[i] = 0; }
            }
        }

        #region flags

        private bool _haveBadgeSytel=false;
        /// <summary>
        /// Set only by loadFromBase, and false before it runs.
        /// </summary>
        public bool haveBadgeSytel
        {
            get
            {
                return this._haveBadgeSytel;
            }
        }

        //TC 314159
        public const string TC_314159_PassageManuel = "314159";


        private bool _haveModeleBadgeRange = false;
        public bool haveModeleBadgeRange
        {
            get
            {
                return this._haveModeleBadgeRange;
            }
        }

        private bool _noCheckBadgeValidOnTouchPanel = false;
        /// <summary>
        /// The stored no-check flag overrides everything. Otherwise this is true only for an
        /// unknown or zero model, the 10- and 12-digit QUAMERA barcodes and QUAMERA prox.
        /// </summary>
        public bool checkBadgeValidOnTouchPanel
        {
            get
            {
                if (this._noCheckBadgeValidOnTouchPanel)
                {
                    return false;
                }
                else if (this.modelebadge == ModeleBadge.ModeleUnknown
                    || (int)this.modelebadge == 0
                    || this.modelebadge == ModeleBadge.ModeleCodeBarreQUAMERA10
                    || this.modelebadge == ModeleBadge.ModeleCodeBarreQUAMERA12
                    || this.modelebadge == ModeleBadge.ModeleProxQUAMERA)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Multi-line summary for logs; sitesID must be loaded first, since the loop reads it
        /// directly.
        /// </summary>
        public override string ToString()
        {
            string s = "Sites : ";
            foreach (int site in sitesID)
	        {
                s += site.ToString() + " - ";
	        }

            s += QUAMERA.QUAMERAFunctions.newLine() + " autoriser_site_0 : " + autoriser_site_0.ToString();
            s += QUAMERA.QUAMERAFunctions.newLine() + " noCheckBadgeValidOnTouchPanel : " + _noCheckBadgeValidOnTouchPanel.ToString();
            s += QUAMERA.QUAMERAFunctions.newLine() + " controler_modulo : " + controler_modulo.ToString();
            s += QUAMERA.QUAMERAFunctions.newLine() + " codeBarreCrypted_only : " + codeBarreCrypted_only.ToString();
            s += QUAMERA.QUAMERAFunctions.newLine() + " proxCrypted_only : " + proxCrypted_only.ToString();
            s += QUAMERA.QUAMERAFunctions.newLine() + " modelebadge : " + this.modelebadge.ToString();
            s += QUAMERA.QUAMERAFunctions.newLine() + " useBadgeOubliTicket : " + useBadgeOubliTicket.ToString();
            s += QUAMERA.QUAMERAFunctions.newLine() + " haveBadgeSytel : " + this._haveBadgeSytel.ToString();
            s += QUAMERA.QUAMERAFunctions.newLine() + " prox_badge_5_chiffres : " + prox_badge_5_chiffres.ToString();
            s += QUAMERA.QUAMERAFunctions.newLine();

            return s;
        }


    }
}
