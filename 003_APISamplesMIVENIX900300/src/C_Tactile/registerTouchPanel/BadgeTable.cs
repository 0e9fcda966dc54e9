/*
 * Turns a raw badge read into a Badge built from the BADGE table, and maps a badge number back to
 * its read string. Three static tri-state flags start at notDefined and cache facts about the
 * database: whether BADGE has NUM_CRP (the encrypted layout), the TABLEBADGE_ISDECIMAL parameter,
 * and whether an INACTIF column exists. Each flag is queried on first use and then kept for the
 * life of the process. The lookup tries looser and looser WHERE clauses, and it accepts a match
 * only when one row, or one active row, remains.
 */
using System;
using QUAMERA;
using System.Data;

namespace MIVENIX
{
    public class BadgeTable
    {
        /// <summary>
        /// Cached result of the NUM_CRP column check; only setTableIsCrypted writes it, and only
        /// while it is still notDefined.
        /// </summary>
        static QUAMERABool _tableIsCrypted = QUAMERABool.notDefined;

        /// <summary>
        /// Cached PARAM_BADGES.TABLEBADGE_ISDECIMAL value; it becomes booltrue when that query
        /// throws.
        /// </summary>
        static QUAMERABool _tableIsDecimal = QUAMERABool.notDefined;

        public static QUAMERABool tableIsCrypted
        {
            get
            {
                return _tableIsCrypted;
            }
        }

        public static QUAMERABool tableIsDecimal
        {
            get
            {
                return _tableIsDecimal;
            }
        }
        /// <summary>
        /// Cached existence of BADGE.INACTIF; the public setter lets a caller force it, or reset it
        /// to notDefined so the next lookup checks again.
        /// </summary>
        private static QUAMERABool _inactifExists = QUAMERABool.notDefined;

        public static QUAMERABool inactifExists
        {
            get
            {
                return _inactifExists;
            }
            set
            {
                _inactifExists = value;
            }
        }

        public static void setTableIsdecimal(DMISQLInterface dataconnection)
        {
            // The query runs only while the flag is undefined, so later calls cost nothing.
            if (tableIsDecimal == QUAMERABool.notDefined)
            {
                try
                {
                    _tableIsDecimal = QUAMERABoolConvert.fromBool(dataconnection.SelectInt("select TABLEBADGE_ISDECIMAL from PARAM_BADGES") == 1);
                }
                catch
                {
                    // Any exception from the query leaves the table treated as decimal.
                    _tableIsDecimal = QUAMERABool.booltrue;
                }

            }
        }

        public static void setTableIsCrypted(DMISQLInterface dataconnection)
        {
            if (tableIsCrypted == QUAMERABool.notDefined)
            {
                // A field-existence result above zero marks the table as encrypted; exceptions
                // here are not caught and reach the caller.
                _tableIsCrypted = QUAMERABoolConvert.fromBool(dataconnection.SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("BADGE", "NUM_CRP")) > 0);
            }
        }


        public static Badge getBadgeNumFromTableBADGE(DMISQLInterface dataconnection, string v_badgeLu)
        {

            try
            {
                if (inactifExists == QUAMERABool.notDefined)
                {
                    // Failures here fall into the outer catch, so the lookup returns null.
                    inactifExists = QUAMERABoolConvert.fromBool(dataconnection.SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("BADGE", "INACTIF")) > 0);
                }

                Badge retBadge = null;
                setTableIsdecimal(dataconnection);
                bool dopadding = false;
                string badgeNum = "";
                string badgeNum16 = string.Empty;

                // A read starting with "0A" also gets a variant without that prefix and without
                // leading zeros: "0A000123456" gives badgeNum16 "123456".
                if (v_badgeLu.IndexOf("0A") == 0)
                {
                    string substring = v_badgeLu.Substring(2, v_badgeLu.Length - 2);

                    foreach (char currentChar in substring)
                    {
                        if (currentChar != '0')
                            dopadding = true;

                        if (dopadding)
                        {
                            badgeNum16 += currentChar;
                        }
                    }
                }
                dopadding = false;
                // badgeNum is the read with its leading zeros stripped: "00012345678" gives
                // "12345678", and "0A000123456" gives "A000123456" because only zeros are dropped.
                foreach (char r in v_badgeLu)
                {
                    if (r != '0')
                        dopadding = true;

                    if (dopadding)
                    {
                        badgeNum += r;
                    }
                }
                // on détermine si table badge est cryptée
                setTableIsCrypted(dataconnection);




                string sql = "select * from BADGE ";
                DataTable dt = null;

                if (tableIsCrypted == QUAMERABool.booltrue)
                {

                    // In the encrypted layout LU_CRP is compared with the encrypted full read and
                    // the encrypted zero-stripped read; none of the fuzzy fallbacks below apply.
                    sql += " where (LU_CRP = " + QUAMERAFirebird.quotedStr(CryptageTableBadge.crypt(badgeNum))
                        + " or LU_CRP = " + QUAMERAFirebird.quotedStr(CryptageTableBadge.crypt(v_badgeLu)) + ")";
                    dt = dataconnection.Select(sql);
                }
                else
                {
                    string whereSql = "";


                    whereSql = " BADGE_NUM = " + QUAMERAFirebird.quotedStr(v_badgeLu);
                    // The stripped variants join the OR only when they are six characters or
                    // longer.
                    if (badgeNum.Length >= 6)
                        whereSql += " or BADGE_NUM = " + QUAMERAFirebird.quotedStr(badgeNum);
                    if (badgeNum16.Length >= 6)
                        whereSql += " or BADGE_NUM = " + QUAMERAFirebird.quotedStr(badgeNum16);

                    dt = dataconnection.Select(sql + " where (" + whereSql + ")");

                    if (dt.Rows.Count == 0)
                    {
                        // Fallback when modulo control is off: keep the last eight characters,
                        // drop the final one, and match any BADGE_NUM that ends in those seven
                        // plus one more character. "0012345678" gives the pattern "%1234567_". An
                        // empty read makes Substring throw, and the outer catch returns null.
                        if (Badge.badgeParams.controler_modulo == false)
                        {
                            string badgelu = v_badgeLu;

                            if (v_badgeLu.Length > 8)
                            {
                                badgelu = v_badgeLu.Substring((v_badgeLu.Length - 8), 8);
                            }

                            badgelu = badgelu.Substring(0, badgelu.Length - 1);

                            // Each fallback appends to whereSql, so the earlier exact conditions
                            // stay in the query.
                            whereSql += " or BADGE_NUM like " + QUAMERAFirebird.quotedStr("%" + badgelu + "_");

                            dt = dataconnection.Select(sql + " where (" + whereSql + ")");
                        }

                        // Last resort, only for reads longer than five characters: any BADGE_NUM
                        // that contains the full read.
                        if ((dt.Rows.Count == 0) && (v_badgeLu.Length > 5))
                        {
                            whereSql += " or BADGE_NUM like " + QUAMERAFirebird.quotedStr("%" + v_badgeLu + "%");
                            dt = dataconnection.Select(sql + " where (" + whereSql + ")");
                        }



                    }
                }

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        DataRow dr;
                        // Several rows are narrowed to those with INACTIF 0 or null. More than one
                        // survivor, or no INACTIF column, logs a message and returns null. With no
                        // active survivor, foundRola[0] throws and the outer catch returns null.
                        if (dt.Rows.Count > 1)
                        {
                            if (inactifExists == QUAMERABool.booltrue)
                            {
                                DataRow[] foundRola = dt.Select(" (INACTIF = 0 or INACTIF is null) ");
                                if (foundRola.Length > 1)
                                {

                                    QUAMERAConsole.WriteLine("Info : Plusieurs badges ds table BADGES - Badge lu " + v_badgeLu + " - sql : " + sql);
                                    return null;
                                }
                                dr = foundRola[0];
                            }
                            else
                            {
                                QUAMERAConsole.WriteLine("Info : Plusieurs badges ds table BADGES - Badge lu " + v_badgeLu + " - sql : " + sql);
                                return null;
                            }

                        }
                        else
                        {
                            dr = dt.Rows[0];
                        }

                        int v_badgeInt = 0;
                        BadgeFonction v_fonction = BadgeFonction.FB_PassageClient;
                        BadgeType v_typeBadge = BadgeType.BadgeClient;


                        // An inactive row raises AccesException(Badge_Inactif); the dedicated
                        // catch rethrows it instead of returning null.
                        if ((inactifExists == QUAMERABool.booltrue) && QUAMERADataRow.getbool(dr, "INACTIF"))
                        {
                            QUAMERAConsole.WriteLine("Badge lu inactif : " + v_badgeLu);
                            throw new AccesException(codeAcces.Badge_Inactif);

                        }

                        // The badge number comes from decrypting NUM_CRP in the encrypted layout
                        // and from the BADGE column otherwise; it stays 0 when the source is empty
                        // or null.
                        if (tableIsCrypted == QUAMERABool.booltrue)
                        {
                            string num_crp = QUAMERADataRow.getString(dr, "NUM_CRP");
                            if (num_crp != string.Empty)
                            {
                                v_badgeInt = int.Parse(CryptageTableBadge.decrypt(num_crp));
                            }
                        }
                        else if (dr["BADGE"] != System.DBNull.Value)
                        {
                            v_badgeInt = (int)dr["BADGE"];
                        }

                        // A null FONCTION_BADGES_TECH or TYPE_BADGE keeps the default
                        // FB_PassageClient or BadgeClient; raw ints are cast to the enums with no
                        // range check.
                        if (dr["FONCTION_BADGES_TECH"] != System.DBNull.Value)
                        {
                            v_fonction = (BadgeFonction)(int)(dr["FONCTION_BADGES_TECH"]);
                        }

                        if (dr["TYPE_BADGE"] != System.DBNull.Value)
                        {
                            v_typeBadge = (BadgeType)((int)dr["TYPE_BADGE"]);
                        }

                        // The Badge keeps the original read string, not the stripped variant that
                        // matched.
                        retBadge = new Badge(v_badgeLu, v_badgeInt, v_fonction, v_typeBadge);
                        retBadge.individuTableBadge = QUAMERADataRow.getInt_CheckExists(dr, "individu");
                    }
                }
                return retBadge;
            }
            catch (AccesException)
            {
                throw;
            }
            catch
            {
                // Any other exception, including query or int.Parse failures, yields null, the
                // same result as "not found".
                return null;
            }
        }

        /// <summary>
        /// Reverse lookup from badge number to read string. In the encrypted layout it encrypts the
        /// number, fetches LU_CRP by NUM_CRP and decrypts it; in the plain layout it returns
        /// BADGE_NUM where BADGE equals the number. Exceptions are not caught here.
        /// </summary>
        public static string getBadgeLuFromBadgeIndiv(DMISQLInterface dataconnection, int badgeIndividu)
        {
            setTableIsCrypted(dataconnection);
            setTableIsdecimal(dataconnection);

            if (tableIsCrypted == QUAMERABool.booltrue)
            {
                string numcrp = CryptageTableBadge.crypt(badgeIndividu.ToString());
                return CryptageTableBadge.decrypt(dataconnection.SelectString("select LU_CRP from BADGE where NUM_CRP = " + QUAMERAFirebird.ToSQLString(numcrp.ToString())));
            }
            else
            {
                return dataconnection.SelectString("select BADGE_NUM from BADGE where BADGE = " + badgeIndividu.ToString());

            }
        }

    }
}
