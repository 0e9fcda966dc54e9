/*
 * Adapts the generic access-control module to touch-panel readers. The constructor also builds a
 * helper that supplies pending commands per reader and sets up the forgotten-badge control. Reader
 * configuration is synchronised with the database and then read back from it. Badge and person
 * lists are exported to text files under the application path. Korrigo badges are enrolled by
 * writing BADGE rows and, for the Korrigo model, an enrolment record.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using MIVENIX;

using QUAMERA;

using System.Data;
using System.Windows.Forms;

namespace TouchPanel
{
    public class CheckAccesModuleTouchPanel : CheckAccesModule
    {
        /// <summary>
        /// Holds the helper that supplies pending commands per reader. It stays null if its
        /// construction throws, because the exception is swallowed.
        /// </summary>
        private TouchPanel_action _touchPanel_action;
        public CheckAccesModuleTouchPanel(DataConnectionMIVENIXAndPhoto v_dataConnection)
            :base(v_dataConnection)
        {
            // Each helper is built in its own try block, so a failure in one neither skips the
            // other nor aborts creation of the module.
            try
            {
                _touchPanel_action = new TouchPanel_action(v_dataConnection);
            }
            catch { }

            try
            // pas très propre...
            {
                BadgeOubliControl.createBadgeOubliControl(v_dataConnection);
            }
            catch { }
        }

        /// <summary>
        /// Updates the given config in place and returns that same object. The argument must be a
        /// TouchPanelCongig, or the cast throws InvalidCastException.
        /// </summary>
        public override object getConfig(object v_currentconfig)
        {
            loadTouchPanelConfigFromBase((TouchPanelCongig)v_currentconfig);
            return v_currentconfig;
        }

        public void loadTouchPanelConfigFromBase(TouchPanelCongig v_config)
        {
            // When the update check returns false, the in-memory config is first written to the
            // base so the load below reads it back. A failed save is only logged, and loading
            // still goes ahead.
            if (!TouchPanelCongig.DoMAJConfigFromBase(v_config.readerID, this))
            {
                try
                {
                    v_config.saveToBase(this);
                }
                catch
                {
                    QUAMERAConsole.WriteLine("Erreur mise à jour table LECTEUR_TOUCHPANEL", QUAMERAConsole.LogLevel.error);
                }
            }

            v_config.loadFromBase(v_config.readerID, this);

            // Opening hours are replaced only when the loader returns a non-empty list. A null or
            // empty result keeps the existing heuresLecteurOpenOnInput.
            if (CheckAccesGeneralParams.generalParams.usePrestationNoControl)
            {
                AccesHebdoLecteurList hllist = DataMIVENIXLoader.loadPrestationAccesNoControl(getDataConnection(), v_config.readersIDList);
                if (hllist != null && hllist.list.Count > 0)
                    v_config.heuresLecteurOpenOnInput = hllist;
            }

        }


        public void setConnexionInfo(int readerID, string connexionInfo)
        {
            DataMIVENIXLoader.setReaderConnexionInfo( getDataConnection(), readerID, connexionInfo);
        }

        /// <summary>
        /// Same as the two-argument overload, but also passes the panel model to the loader.
        /// </summary>
        internal void setConnexionInfo(int readerID, string connexionInfo, ModeleTouchPanel modeleTouchPanel)
        {
            DataMIVENIXLoader.setReaderConnexionInfo(getDataConnection(), readerID, connexionInfo, modeleTouchPanel);
        }

        public List<CheckAccesCommand.Command> getActionsToDo(int v_readerID)
        {
            return _touchPanel_action.getTouchPanelAction(v_readerID);
        }

        public bool loadMAJ()
        {
            throw new System.Exception("Nom imlémenté");
        }

        /// <summary>
        /// Writes one line per BADGE row in the form "read number;number;type;technical function",
        /// for example "0456;123;2;1". It returns the full path of the file.
        /// </summary>
        public string createFichierBadges()
        {
			// Utilisation du decryptage BadgeTable.tableIsCrypted :
				
            string filename = QUAMERAFileNameFunctions.AddToApplicationPath("badges.txt");
            if (File.Exists(filename)) File.Delete(filename);
			// Both flags are set before the loop because tableIsCrypted is tested on each row.
			// When it is set, values come from NUM_CRP/LU_CRP and are decrypted; otherwise they
			// come from the plain BADGE/BADGE_NUM columns.
			MIVENIX.BadgeTable.setTableIsCrypted(getDataConnection());
			MIVENIX.BadgeTable.setTableIsdecimal(getDataConnection());
            DataTable badges = getDataConnection().Select("select * from BADGE");
            StreamWriter outfile = null;
            try
            {
               outfile = new StreamWriter(filename);
               
               string textline = "";
               string num = "";
               string realnum ="";

               foreach (DataRow row in badges.Rows)
                {
                    if (BadgeTable.tableIsCrypted == QUAMERABool.True)
                    {
						num =CryptageTableBadge.decrypt(QUAMERADataRow.getString(row, "NUM_CRP"));
						realnum =CryptageTableBadge.decrypt(QUAMERADataRow.getString(row, "LU_CRP"));
							
					}
					else
					{
						num = QUAMERADataRow.getString(row, "BADGE");
						realnum = QUAMERADataRow.getString(row, "BADGE_NUM");
					}
					
					textline = realnum + ";" +
									num + ";" 
						+ QUAMERADataRow.getString(row, "TYPE_BADGE") + ";"
                        + QUAMERADataRow.getString(row, "FONCTION_BADGES_TECH");
                    outfile.WriteLine(textline);

                }
            }
            finally
            {
                outfile.Close();
            }
			return filename;
        }

 

        public string loadFichierIndividus()
        {
            // Any earlier file is removed, then the list from getListIndividus(false, null) is
            // written in its text format.
            string filename = QUAMERAFileNameFunctions.AddToApplicationPath("individus.txt");
            if (File.Exists(filename)) File.Delete(filename);
            ListIndividuInfo listIndividu = getListIndividus(false, null);
            listIndividu.saveToTextFile(filename);
            return filename;
        }

        internal void enrollerBadge(int individu, string badgeToSave,ModeleBadge modele)
        {
			// On decimal tables the number is normalised through Int64, so "000123" becomes "123".
			// Text that does not parse is kept unchanged.
			if (BadgeTable.tableIsDecimal == QUAMERABool.True)
			{
				try {
					badgeToSave = Int64.Parse(badgeToSave).ToString();
				}
				catch
				{
				}
			}

			// This flag decides whether the korrigo column is set, whether the other badge is
			// deactivated and whether a KORRIGO_ENROL row is written.
			bool emissionKorrigo = modele == ModeleBadge.ModeleKorrigo;


            if (!BadgeKorrigo.isBadgeKorrigo(badgeToSave))
                throw new Exception("ce n'est pas un badge Korrigo");

            DataTable dt;
            int badge;
            dt = Select("select * from BADGE where badge_num = " + DMISQLFormat.toSQL(badgeToSave));
            // Any existing row with this badge_num throws, whatever its korrigo flag or owner.
            // Only a number not yet in BADGE goes on to be saved.
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                if (!QUAMERADataRow.getbool(row, "korrigo"))
                    throw new Exception("Ce n'est pas un badge Korrigo");
                if (QUAMERADataRow.getbool(row, "korrigo"))
                {
                    if (QUAMERADataRow.getInt(row, "individu") == individu)
                        throw new Exception("Votre badge Korrigo est déjà  enregistré");
                    else
                        throw new Exception("Ce badge Korrigo est déjà enregistré pour un autre individu");
                }
            }


            // Takes the person's badge key from the individu table, so the new BADGE row is linked
            // to the same key as the person's other cards.
            badge = SelectInt("select badge from individu where id =  " + individu);
            QUAMERAConsole.WriteLine("Enrollement badge " + badgeToSave + " de l'individu id " + individu + " badge " + badge);
            // Updates the row for this number when one already has an individu; otherwise inserts
            // a new row. The korrigo column is included only for the Korrigo model.
            if (SelectInt("select individu from BADGE where badge_num = " + DMISQLFormat.toSQL(badgeToSave)) > 0)
            {
                Exec("update BADGE set badge = " + badge + " , individu = " + individu +
                    QUAMERAFunctions.IfThen(emissionKorrigo, " , korrigo = 1 ","") +
                " where badge_num = " + DMISQLFormat.toSQL(badgeToSave));
            }
            else
            {
                Exec("insert into badge  (badge,individu,badge_num " + QUAMERAFunctions.IfThen(emissionKorrigo, " , korrigo ","") + " ) values ("
                                    + badge + "," + individu + "," + DMISQLFormat.toSQL(badgeToSave) +
                    QUAMERAFunctions.IfThen(emissionKorrigo, " , 1 ", "") + ")");
            }
            // For Korrigo, the other row sharing the same badge key is marked inactive. The
            // enrolment is then logged, with its id taken from the korrigo_enrol generator and
            // empty values stored as NULL.
            if (emissionKorrigo)
            {
                // trouver le badge Lycée avec souplesse
                string cleBadgeLycee = SelectString("select badge_num from BADGE where badge = " + badge + " and badge_num <> " + DMISQLFormat.toSQL(badgeToSave));
                Exec("update BADGE set inactif = 1 where badge_num = " +
                    DMISQLFormat.NullIfEmpty( cleBadgeLycee));
                
                Exec("insert into KORRIGO_ENROL (id,individu,badgeocs,CARTE_KORRIGO ,CARTE_LYCEE ) values (gen_id(korrigo_enrol, 1),"
                    + individu + "," + DMISQLFormat.NullIfZero( badge) + "," + DMISQLFormat.NullIfEmpty( badgeToSave) + "," + DMISQLFormat.NullIfEmpty(cleBadgeLycee) + ")");
            }
        }
    }
}
