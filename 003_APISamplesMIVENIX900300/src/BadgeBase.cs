/*
 * Holds a badge's identity (site, number, type, function, raw read value) with copy, binary
 * round-trip and formatting helpers, plus a separate set of badge reading parameters that are
 * loaded from and saved to the database. BadgeParams.loadFromBase fills the site list, the
 * PARAM_BADGES flags and the number ranges that map badges to a model. Every step after the site
 * list swallows its own errors, so a missing table, column or bad cast leaves defaults or partial
 * values. saveToTableBadgePARAMS writes the flags and the site list back. getModeleBadgeFromRange
 * and checkBadgeValidOnTouchPanel read the state loaded earlier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;

using QUAMERA;

namespace MIVENIX
{
    public class BadgeBase
    {
        //Copy des valeurs
        public void clone(BadgeBase source)
        {
            _site = source._site;
            _num = source._num;
            _IsCrypted = source._IsCrypted;
            _Type = source._Type;
            _Fonction = source._Fonction;
            _BadgeLu = source._BadgeLu;
            _BadgeDecrypt = source._BadgeDecrypt;
        }

        protected int _site = 0;

        protected int _num = 0;

        protected BadgeFonction _Fonction;
        protected BadgeType _Type;

        protected bool _IsCrypted;


        public int num
        {
            get { return _num; }
            set { _num = value; }
        }


        public BadgeBase()
        {
        }

        public BadgeBase(string v_badgeLu, int v_num, BadgeFonction v_Fonction, BadgeType v_Type)
        {
            _BadgeLu = v_badgeLu;
            _num = v_num;
            _Fonction = v_Fonction;
            _Type = v_Type;
        }

        protected string _BadgeLu = "";
        public string BadgeLu
        {
            get { return _BadgeLu; }
            set { _BadgeLu = value; }
        }

        protected string _BadgeDecrypt = "";

        public BadgeType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public BadgeFonction Fonction
        {
            get { return _Fonction; }
            set { _Fonction = value; }
        }

        /// <summary>
        /// Writes number, raw read value (length-prefixed by BinaryWriter), type and function as
        /// ints; site, encryption flag and decrypted value are not written, and Deserialize must
        /// read in exactly this order.
        /// </summary>
        public void Serialize(Stream stream)
        {
            BinaryWriter w = new BinaryWriter(stream);

            w.Write(_num);

            w.Write(_BadgeLu);
            w.Write((int)_Type);
            w.Write((int)_Fonction);
        }

        /// <summary>
        /// Reads the four fields in Serialize's order; the site and other fields keep their current
        /// values, so a freshly built instance ends with site 0.
        /// </summary>
        public void Deserialize(Stream stream)
        {
            BinaryReader r = new BinaryReader(stream);
            _num = r.ReadInt32();
            _BadgeLu = r.ReadString();
            _Type = (BadgeType)r.ReadInt32();
            _Fonction = (BadgeFonction)r.ReadInt32();
        }

        /// <summary>
        /// PadLeft only widens, so a site above 99999 or a number above 999999 lengthens the
        /// string; e.g. site 12, num 345 gives "00012" + "000345" + "0" = "000120003450".
        /// </summary>
        public string getBadgeNumFormatQUAMERA()
        {
            //-----------------------------
            // FORMAT QUAMERA
            // SITE sur 5 
            // NUM sur 6
            //-----------------------------
            return _site.ToString().PadLeft(5, '0') + _num.ToString().PadLeft(6, '0') + "0"; //ZERO cela doit correspondre au code carte pour etre interprété par le tel SHG
        }

        public string toLogInfos()
        {
            return "Num : " + _num.ToString()
                + " - Site : " + _site.ToString()
                + " - Type : " + _Type.ToString()
                + " - " + _Fonction.ToString()
                ;
        }
    }

    //---------------------------------

    public class BadgeParams
    {

        /// <summary>
        /// Filled by LoadSiteID and null until then, while saveToTableBadgePARAMS and ToString both
        /// iterate it.
        /// </summary>
        public int[] sitesID;
        public bool prox_badge_5_chiffres = false;


        public bool useBadgeOubliTicket = false;

        public bool autoriser_site_0 = false;//si oui, tolérance pour passer des badges de site 0
        public bool codeBarreCrypted_only = false;//Codes barre uniquement en mode crypté (décrypte si crypté)
        public bool proxCrypted_only = false;//Prox badges uniquement en mode crypté (décrypte si crypté)

        public bool controler_modulo = false;//Controle le modulo lors de la lecture des badges ?

        public const string TC_314159_PassageManuel = "314159";
        public void loadFromBase(DMISQLInterface dataconnection)
        {
            // Runs outside any try, so a failing SITES query escapes loadFromBase before any flag
            // is read.
            DataTable ListSitesID = dataconnection.Select("select ID from SITES");
            LoadSiteID(ListSitesID);
            
            try
            {
                
                DataTable dt = dataconnection.Select("select * from PARAM_BADGES");
                // Reset only after the select succeeds. Each column is optional, and a non-null
                // value counts as true only when it equals 1, so 2 or -1 read as false. A value
                // that is not an int throws on the cast, and the catch then skips the remaining
                // flags.
                modelebadge = ModeleBadge.ModeleUnknown;
                if (dt.Rows.Count > 0)
                {
                    // Only the first row of PARAM_BADGES is used.
                    DataRow r = dt.Rows[0];
                    if (dt.Columns.Contains("MODELE_BADGE") && !r.IsNull("MODELE_BADGE"))
                        modelebadge = (ModeleBadge)(int)r["MODELE_BADGE"];
                    if (dt.Columns.Contains("PROX_BADGE_5_CHIFFRES") && !r.IsNull("PROX_BADGE_5_CHIFFRES"))
                        prox_badge_5_chiffres = (int)r["PROX_BADGE_5_CHIFFRES"] == 1;
                    if (dt.Columns.Contains("autoriser_site_0") && !r.IsNull("autoriser_site_0"))
                        autoriser_site_0 = (int)r["autoriser_site_0"] == 1;
                    if (dt.Columns.Contains("codeBarreCrypted_only") && !r.IsNull("codeBarreCrypted_only"))
                        codeBarreCrypted_only = (int)r["codeBarreCrypted_only"] == 1;
                    if (dt.Columns.Contains("proxCrypted_only") && !r.IsNull("proxCrypted_only"))
                        proxCrypted_only = (int)r["proxCrypted_only"] == 1;
                    if (dt.Columns.Contains("controler_modulo") && !r.IsNull("controler_modulo"))
                        controler_modulo = (int)r["controler_modulo"] == 1;
                    if (dt.Columns.Contains("noCheckBadgeValidOnTouchPanel") && !r.IsNull("noCheckBadgeValidOnTouchPanel"))
                        _noCheckBadgeValidOnTouchPanel = (int)r["noCheckBadgeValidOnTouchPanel"] == 1;
                }
            }
            catch
            {

            }
            // Sytel support is true when the global model is SYTEL, or else when any range row
            // uses model D20_24.
            _haveBadgeSytel = modelebadge == ModeleBadge.ModeleSYTEL;
            try
            {
                if (!_haveBadgeSytel)
                    _haveBadgeSytel = dataconnection.SelectInt("select count(*) as N from MODELEBADGE_FOR_BADGES where MODELEBADGE = " + ((int)ModelesBadges.D20_24).ToString()) > 0;
                // True when MODELEBADGE_FOR_BADGES holds at least one row.
                _haveModeleBadgeRange = dataconnection.SelectInt("select count(*) as N from MODELEBADGE_FOR_BADGES") > 0;
            }
            catch { }
            try
            {
                // Rows are appended to the existing list rather than replacing it. A null bound
                // leaves 0 and a null model leaves the enum default. A failing row ends the loop
                // but keeps the rows already added.
                DataTable dt = dataconnection.Select("select * from MODELEBADGE_FOR_BADGES");
                foreach (DataRow r in dt.Rows)
                {
                    BadgeModeleRange rr = new BadgeModeleRange();
                    if (r["badge_debut"] != DBNull.Value)
                        rr.debut = (int)r["badge_debut"];
                    if (r["badge_fin"] != DBNull.Value)
                        rr.fin = (int)r["badge_fin"];
                    if (r["modelebadge"] != DBNull.Value)
                        rr.modele = (ModeleBadge)(int)r["modelebadge"];
                    badgeModeleRangeList.Add(rr);
                }
            }
            catch { }

            try
            {
                // True as soon as BADGE_OUBLI_PASSAGE holds any row.
                useBadgeOubliTicket = dataconnection.SelectInt("select count(*) as N from BADGE_OUBLI_PASSAGE") > 0;
            }
            catch { }



        }
        public void saveToTableBadgePARAMS(DMISQLInterface dataconnection)
        {
            // The update has no where clause, so every PARAM_BADGES row receives the same values;
            // the range list and useBadgeOubliTicket are not written.
            string sql = "update PARAM_BADGES set "
                + "MODELE_BADGE = " + ((int)modelebadge).ToString()
                + ", noCheckBadgeValidOnTouchPanel = " + QUAMERAConvert.boolToInt(_noCheckBadgeValidOnTouchPanel).ToString()
                + ", prox_badge_5_chiffres = " + QUAMERAConvert.boolToInt(prox_badge_5_chiffres).ToString()
                + ", proxCrypted_only = " + QUAMERAConvert.boolToInt(proxCrypted_only).ToString()
                + ", autoriser_site_0 = " + QUAMERAConvert.boolToInt(autoriser_site_0).ToString()
                + ", codeBarreCrypted_only = " + QUAMERAConvert.boolToInt(codeBarreCrypted_only).ToString()
                + ", controler_modulo = " + QUAMERAConvert.boolToInt(controler_modulo).ToString()
                ;
            dataconnection.Exec(sql);
            // SITES is emptied and refilled from sitesID, so sitesID must be set first; an empty
            // array leaves the table empty.
            dataconnection.Exec("delete from SITES");
            foreach (int id in sitesID)//on sauvegarde la liste des sites courants
                dataconnection.Exec("insert into SITES (ID) values (" + id.ToString() + ")");

        }

        /// <summary>
        /// Returns the model of the first range with debut &lt;= badgeNum &lt;= fin, both ends
        /// inclusive. With ranges 1000-1999 and 1500-2500, badge 1500 takes the first range's
        /// model, and 3000 gives ModeleUnknown.
        /// </summary>
        public ModeleBadge getModeleBadgeFromRange(int badgeNum)
        {
            foreach (BadgeModeleRange br in badgeModeleRangeList)
                if (badgeNum >= br.debut && badgeNum <= br.fin)
                    return br.modele;
            return ModeleBadge.ModeleUnknown;

        }
        public void LoadSiteID(DataTable ListID)
        {
            // One slot per row; a column-0 value that does not parse as an int, a database null
            // included, becomes 0 rather than being skipped.
            sitesID = new int[ListID.Rows.Count];
            for (int i = 0; i < ListID.Rows.Count; i++)
                try
                {
                    sitesID[i] = int.Parse(ListID.Rows[i][0].ToString());
                }
                catch
                {
                    sitesID[i] = 0;
                }

        }

        private List<BadgeModeleRange> badgeModeleRangeList = new List<BadgeModeleRange>();
        public ModeleBadge modelebadge = ModeleBadge.ModeleUnknown;

        private bool _haveBadgeSytel = false;
        public bool haveBadgeSytel
        {
            get { return _haveBadgeSytel; }
        }
        private bool _haveModeleBadgeRange = false;
        public bool haveModeleBadgeRange
        {
            get { return _haveModeleBadgeRange; }
        }

        /// <summary>
        /// One MODELEBADGE_FOR_BADGES row: inclusive number bounds and the model that applies to
        /// them.
        /// </summary>
        private struct BadgeModeleRange
        {
            public int debut;
            public int fin;
            public ModeleBadge modele;
        }

        private bool _noCheckBadgeValidOnTouchPanel = false;
        public bool checkBadgeValidOnTouchPanel
        {
            get
            {
                // The stored opt-out wins over the model; otherwise only the five listed models
                // ask for the check, and any other, such as ModeleSYTEL, returns false.
                if (_noCheckBadgeValidOnTouchPanel)
                    return false;
                if (modelebadge == ModeleBadge.ModeleUnknown
                    || modelebadge == ModeleBadge.ModeleNonPreciseToutEstaAccepte
                    || modelebadge == ModeleBadge.ModeleCodeBarreQUAMERA10
                    || modelebadge == ModeleBadge.ModeleCodeBarreQUAMERA12
                    || modelebadge == ModeleBadge.ModeleProxQUAMERA)
                    return true;
                return false;
            }
        }
        public override string ToString()
        {
            string ret = "Sites : ";
            // Each site is followed by " - ", so sites 1 and 2 give "Sites : 1 - 2 - "; sitesID
            // must be set or this throws.
            foreach (int site in sitesID)
                ret += site.ToString() + " - ";
            ret +=
                    QUAMERAFunctions.newLine() + " autoriser_site_0 : " + autoriser_site_0.ToString()
                + QUAMERAFunctions.newLine() + " noCheckBadgeValidOnTouchPanel : " + _noCheckBadgeValidOnTouchPanel.ToString()
                + QUAMERAFunctions.newLine() + " controler_modulo : " + controler_modulo.ToString()
                + QUAMERAFunctions.newLine() + " codeBarreCrypted_only : " + codeBarreCrypted_only.ToString()
                + QUAMERAFunctions.newLine() + " proxCrypted_only : " + proxCrypted_only.ToString()
                + QUAMERAFunctions.newLine() + " modelebadge : " + modelebadge.ToString()
                + QUAMERAFunctions.newLine() + " useBadgeOubliTicket : " + useBadgeOubliTicket.ToString()
                + QUAMERAFunctions.newLine() + " haveBadgeSytel : " + _haveBadgeSytel.ToString()
                + QUAMERAFunctions.newLine() + " prox_badge_5_chiffres : " + prox_badge_5_chiffres.ToString()
                + QUAMERAFunctions.newLine()
                ;
            return ret;
        }

    }


}
