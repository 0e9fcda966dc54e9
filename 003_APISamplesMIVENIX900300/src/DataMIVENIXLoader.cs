/*
 * Reads and writes shared tables through DataConnectionMIVENIX, building SQL text for Select,
 * SelectValue, SelectInt, SelectInt64 or Exec. Reader settings are copied from a LECTEUR row onto
 * a ReaderBase; display flags that are null fall back to ReaderBase general values. Opening hours
 * without control are grouped per reader and per weekday. Photos come from a separate connection
 * that may be null. Passage counts are limited to one day and service and to accepted or forced
 * passages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Lectures et écritures en base partagées : lecteurs, photos, comptages des passages, structure de la base.
    /// </summary>
    public static class DataMIVENIXLoader
    {
        #region lecteur

        /// <summary>
        /// charge les paramètres du lecteur reader.Id depuis la table LECTEUR ; sans ligne, le lecteur garde ses valeurs par défaut
        /// </summary>
        public static void LoadReader(DataConnectionMIVENIX dataConnection, ReaderBase reader)
        {
            DataTable dt = dataConnection.Select("select DESIGNATION, SERVICE, DISPLAY_PHOTO, DISPLAY_SOLDE, DISPLAY_SOLDE_STUDENT, DISPLAY_SOLDE_POSTPAIEMENT, "
                + " DISPLAYSOLDE_NREPASSEUL, PRESTATION_RESA, REPAS, SERVICE_HORS_RESA, NO_RECORD_PASSAGE, ANTI_PASS_BACK_SEC, ENTREE, CONSULTATION, BOISSONADD "
                + " from LECTEUR where ID = " + reader.Id.ToString());

            // With an unknown ID every field of reader is left untouched, including the display
            // flags that would otherwise take the general defaults.
            if (dt.Rows.Count == 0)
            {
                return;
            }

            DataRow r = dt.Rows[0];

            // DESIGNATION and SERVICE are copied only when set, so a null keeps the reader's
            // current value; the columns read with getInt below turn a null into 0 instead.
            if (!r.IsNull("DESIGNATION"))
            {
                reader.name = r["DESIGNATION"].ToString();
            }
            if (!r.IsNull("SERVICE"))
            {
                reader.service = (Service)r.getInt("SERVICE");
            }

            // A null display column means the general setting applies: the static ReaderBase value
            // is passed as the default.
            reader.display_photo = r.getbool_ifNotNullAndExists("DISPLAY_PHOTO", ReaderBase.displayPhotoGeneral);
            reader.display_solde = r.getbool_ifNotNullAndExists("DISPLAY_SOLDE", ReaderBase.displaySoldeGeneral);
            reader.display_solde_student = r.getbool_ifNotNullAndExists("DISPLAY_SOLDE_STUDENT", ReaderBase.displaySoldeStudentGeneral);
            reader.display_solde_postpaiment = r.getbool_ifNotNullAndExists("DISPLAY_SOLDE_POSTPAIEMENT", ReaderBase.displaySoldePostpaiementGeneral);
            reader.display_Solde_NRepasSeul = r.getbool_ifNotNullAndExists("DISPLAYSOLDE_NREPASSEUL", ReaderBase.displaySoldeNRepasSeulGeneral);

            reader.prestationResa = r.getInt("PRESTATION_RESA");
            reader.repasResa = r.getInt("REPAS");
            // A null SERVICE_HORS_RESA becomes (Service)0.
            reader.service_hors_resa = (Service)r.getInt("SERVICE_HORS_RESA");
            reader.noRecordPassage = r.getbool_ifNotNullAndExists("NO_RECORD_PASSAGE", false);
            reader.AntiPassBack_sec = r.getInt("ANTI_PASS_BACK_SEC");
            // A null ENTREE is cast from -1 rather than 0, so it stays distinct from a stored 0.
            reader.entree = (QUAMERABool)(r.IsNull("ENTREE") ? -1 : r.getInt("ENTREE"));
            reader.consultation = r.getbool_ifNotNullAndExists("CONSULTATION", false);
            reader.boissonAdd = r.getbool_ifNotNullAndExists("BOISSONADD", false);
        }

        /// <summary>
        /// note la dernière connexion du lecteur ("ip:port") dans la table LECTEUR
        /// </summary>
        public static void setReaderConnexionInfo(DataConnectionMIVENIX dataConnection, int readerID, string connexionInfo)
        {
            // connexionInfo is passed through DMISQLFormat.toSQL before going into the statement;
            // DATE_CONNEXION takes the database's current_timestamp, not the local clock.
            dataConnection.Exec("update LECTEUR set CONNEXION_INFO = " + DMISQLFormat.toSQL(connexionInfo)
                + ", DATE_CONNEXION = current_timestamp where ID = " + readerID.ToString());
        }

        public static void setReaderConnexionInfo(DataConnectionMIVENIX dataConnection, int readerID, string connexionInfo, ModeleTouchPanel modeleTouchPanel)
        {
            // Same update as the overload above, also storing the touch panel model as its integer
            // enum value.
            dataConnection.Exec("update LECTEUR set CONNEXION_INFO = " + DMISQLFormat.toSQL(connexionInfo)
                + ", DATE_CONNEXION = current_timestamp, MODELE_TOUCHPANEL = " + ((int)modeleTouchPanel).ToString()
                + " where ID = " + readerID.ToString());
        }

        /// <summary>
        /// horaires d'ouverture sans contrôle, par lecteur : prestations NO_CONTROL = 1, leurs accès (jours) et heures d'accès ;
        /// une prestation sans PRESTATION_LECTEUR vaut pour tous les lecteurs
        /// </summary>
        /// <param name="readersIDList">identifiants des lecteurs séparés par des virgules</param>
        public static AccesHebdoLecteurList loadPrestationAccesNoControl(DataConnectionMIVENIX dataConnection, string readersIDList)
        {
            AccesHebdoLecteurList result = new AccesHebdoLecteurList();

            // A null or blank list returns an empty result without querying.
            if (readersIDList == null || readersIDList.Trim() == "")
            {
                return result;
            }

            // Only access rows with REGROUPEMENT = 1 and both hours set are read. The left join
            // gives a null LECTEUR for a prestation with no PRESTATION_LECTEUR row, and one row
            // per linked reader otherwise. Ordering by HEURE_DEBUT puts each day's slots in start
            // order.
            DataTable dt = dataConnection.Select("select pl.LECTEUR, a.LUNDI, a.MARDI, a.MERCREDI, a.JEUDI, a.VENDREDI, a.SAMEDI, a.DIMANCHE, "
                + " h.HEURE_DEBUT, h.HEURE_FIN "
                + " from PRESTATION p "
                + " join ACCES a on a.PRESTATION = p.ID and a.REGROUPEMENT = 1 "
                + " join HEURE_ACCES h on h.ACCES = a.ID "
                + " left join PRESTATION_LECTEUR pl on pl.PRESTATION = p.ID "
                + " where p.NO_CONTROL = 1 and h.HEURE_DEBUT is not null and h.HEURE_FIN is not null "
                + " order by h.HEURE_DEBUT");

            // Day columns are in Monday-to-Sunday order; index j matches accesJours[j] and the
            // lundi..dimanche assignments below.
            string[] jours = new string[] { "LUNDI", "MARDI", "MERCREDI", "JEUDI", "VENDREDI", "SAMEDI", "DIMANCHE" };

            foreach (string s in readersIDList.Split(','))
            {
                int readerID;
                // Entries that are not integers, such as the empty one in "3,,5", are skipped.
                if (!int.TryParse(s.Trim(), out readerID))
                {
                    continue;
                }

                AccesHebdoLecteur acces = new AccesHebdoLecteur();
                acces.idlecteur = readerID;
                List<AccesJour>[] accesJours = new List<AccesJour>[7];
                bool found = false;

                foreach (DataRow r in dt.Rows)
                {
                    // A row applies to this reader if it names the reader or names none; with the
                    // list "3,5", a row with a null LECTEUR is added to both readers.
                    if (!r.IsNull("LECTEUR") && r.getInt("LECTEUR") != readerID)
                    {
                        continue;
                    }
                    for (int j = 0; j < 7; j++)
                    {
                        // A day counts only when its column equals exactly 1.
                        if (r.getInt(jours[j]) == 1)
                        {
                            if (accesJours[j] == null)
                            {
                                accesJours[j] = new List<AccesJour>();
                            }
                            // HEURE_DEBUT and HEURE_FIN are cast straight to DateTime, so these
                            // columns must come back as DateTime values.
                            accesJours[j].Add(new AccesJour((DateTime)r["HEURE_DEBUT"], (DateTime)r["HEURE_FIN"]));
                            found = true;
                        }
                    }
                }

                // A reader with no matching slot is left out of the result; days without slots
                // keep a null list rather than an empty one.
                if (found)
                {
                    acces.lundi = accesJours[0];
                    acces.mardi = accesJours[1];
                    acces.mercredi = accesJours[2];
                    acces.jeudi = accesJours[3];
                    acces.vendredi = accesJours[4];
                    acces.samedi = accesJours[5];
                    acces.dimanche = accesJours[6];
                    result.list.Add(acces);
                }
            }

            return result;
        }

        #endregion

        #region photo

        /// <summary>
        /// photo de l'individu dans la base photos ; null si pas de photo ou pas de base photos
        /// </summary>
        public static byte[] GetPhoto(DataConnectionMIVENIX dataConnectionPhoto, int individuID)
        {
            // Without a photo connection there is no photo.
            if (dataConnectionPhoto == null)
            {
                return null;
            }

            // The as cast turns any result that is not a byte[] into null.
            return dataConnectionPhoto.SelectValue("select PHOTO from PHOTO where INDIVIDU = " + individuID.ToString()) as byte[];
        }

        /// <summary>
        /// date de la photo de l'individu ; date nulle (MIVENIXCommon.getNullDate) si pas de photo
        /// </summary>
        public static DateTime havePhoto(DataConnectionMIVENIX dataConnectionPhoto, int individuID)
        {
            if (dataConnectionPhoto == null)
            {
                return MIVENIXCommon.getNullDate();
            }

            // Only rows with a stored photo are considered.
            object value = dataConnectionPhoto.SelectValue("select DATE_PHOTO from PHOTO where INDIVIDU = " + individuID.ToString() + " and PHOTO is not null");

            if (value == null)
            {
                return MIVENIXCommon.getNullDate();
            }

            return Convert.ToDateTime(value);
        }

        #endregion

        #region comptage des passages

        /// <summary>
        /// ID du dernier passage enregistré
        /// </summary>
        public static long lastPassageAdded(DataConnectionMIVENIX dataConnection)
        {
            return dataConnection.SelectInt64("select max(ID) from PASSAGE");
        }

        /// <summary>
        /// passages acceptés (ou forcés) du jour pour le service, sur les lecteurs donnés (tous si la liste est vide) ;
        /// withPassageRegul : compte aussi les passages de régularisation, saisis sans lecteur
        /// </summary>
        public static int getCountPassage(DataConnectionMIVENIX dataConnection, Service service, bool withPassageRegul, int[] readerIDList)
        {
            // The day is taken from the local clock at the time of the call.
            return dataConnection.SelectInt(getCountPassage_sql(service, withPassageRegul, readerIDList, DateTime.Now));
        }

        public static int getCountPassageOfPrestation(DataConnectionMIVENIX dataConnection, Service service, bool withPassageRegul, int[] readerIDList, int prestation)
        {
            // The prestation condition is appended after the generated WHERE clause, which ends on
            // a complete condition, so it only narrows the count.
            return dataConnection.SelectInt(getCountPassage_sql(service, withPassageRegul, readerIDList, DateTime.Now)
                + " and p.PRESTATION = " + prestation.ToString());
        }

        private static string getCountPassage_sql(Service service, bool withPassageRegul, int[] readerIDList, DateTime jour)
        {
            string sql = "select count(p.ID) from PASSAGE p "
                + " where p.JOUR = " + QUAMERAFirebird.ToSQLJour(jour)
                + " and p.SERVICE = " + ((int)service).ToString()
                + " and (p.REFUS = 0 or p.FORCED = 1) ";

            // Builds "3,7,9" from the reader IDs; a null or empty array leaves it as "".
            string lecteurs = "";
            if (readerIDList != null)
            {
                foreach (int id in readerIDList)
                {
                    lecteurs += (lecteurs == "" ? "" : ",") + id.ToString();
                }
            }

            // Readers {3,7} with regul give "LECTEUR in (3,7) or LECTEUR is null", and without
            // regul only the in clause. No readers with regul add nothing and count every passage,
            // while no readers without regul keep only passages that have a reader. The outer
            // parentheses keep the "or" inside the chain of "and".
            if (lecteurs != "")
            {
                sql += " and (p.LECTEUR in (" + lecteurs + ")" + (withPassageRegul ? " or p.LECTEUR is null" : "") + ") ";
            }
            else if (!withPassageRegul)
            {
                sql += " and p.LECTEUR is not null ";
            }

            return sql;
        }

        /// <summary>
        /// nombre de passages acceptés (ou forcés) du jour de jourheure pour le service, par lecteur : [i,0] = lecteur, [i,1] = nombre ;
        /// en restauration, ne compte que le repas courant (currentRepas, cherché s'il vaut 0 ; tout le jour s'il n'y a pas de repas)
        /// </summary>
        public static int[,] getCountPassageByReader(DataConnectionMIVENIX dataConnection, Service service, DateTime jourheure, ref int currentRepas)
        {
            string sql = "select p.LECTEUR, count(p.ID) from PASSAGE p "
                + " where p.JOUR = " + QUAMERAFirebird.ToSQLJour(jourheure)
                + " and p.SERVICE = " + ((int)service).ToString()
                + " and (p.REFUS = 0 or p.FORCED = 1) "
                + " and p.LECTEUR is not null ";

            // Only restauration counts are limited to a meal. currentRepas is ref, so a meal found
            // here is handed back and a later call that passes it skips the lookup.
            if (service == Service.C_Restauration)
            {
                if (currentRepas == 0)
                {
                    // Passing true means that between meals, the last meal to end keeps being
                    // counted.
                    currentRepas = getCurrentRepasWithCompte(dataConnection, jourheure, true);
                }
                if (currentRepas != 0)
                {
                    // If no meal is found, currentRepas stays 0 and the whole day is counted.
                    sql += " and p.IDREPAS = " + currentRepas.ToString();
                }
            }

            DataTable dt = dataConnection.Select(sql + " group by p.LECTEUR");

            // There is one row per reader with at least one passage; readers without passages do
            // not appear.
            int[,] result = new int[dt.Rows.Count, 2];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                result[i, 0] = Convert.ToInt32(dt.Rows[i][0]);
                result[i, 1] = Convert.ToInt32(dt.Rows[i][1]);
            }

            return result;
        }

        /// <summary>
        /// repas dont les heures contiennent l'heure de jourheure ; entre deux repas et si dernierSiAucun, le dernier repas terminé
        /// (le compteur garde son compte jusqu'au repas suivant) ; 0 sinon
        /// </summary>
        public static int getCurrentRepasWithCompte(DataConnectionMIVENIX dataConnection, DateTime jourheure, bool dernierSiAucun)
        {
            // Only times of day are compared: both REPAS hours and the given instant are cast to
            // time.
            string heure = QUAMERAFirebird.ToSQLHeureCast(jourheure);

            // Both bounds are inclusive; when meals overlap, the one with the earliest HEURE_DEBUT
            // wins.
            int repas = dataConnection.SelectInt("select first 1 ID from REPAS where cast(HEURE_DEBUT as time) <= " + heure
                + " and cast(HEURE_FIN as time) >= " + heure + " order by HEURE_DEBUT");

            if (repas == 0 && dernierSiAucun)
            {
                // Takes the meal whose end is the latest before the hour; at 15:00, with meals
                // ending at 09:00 and 14:00, the 14:00 meal is chosen.
                repas = dataConnection.SelectInt("select first 1 ID from REPAS where cast(HEURE_FIN as time) < " + heure
                    + " order by cast(HEURE_FIN as time) desc");
            }

            return repas;
        }

        /// <summary>
        /// prochain jour (après aujourd'hui) ayant des réservations pour le repas ; demain s'il n'y en a pas
        /// </summary>
        public static DateTime getNextJourOfRepas(DataConnectionMIVENIX dataConnection, int idRepas)
        {
            // Looks only at reservation passages dated strictly after today, accepted or forced,
            // and takes the earliest DATE_REPAS_RESA.
            object value = dataConnection.SelectValue("select min(p.DATE_REPAS_RESA) from PASSAGE p "
                + " where p.SERVICE = " + ((int)Service.C_Reservation).ToString()
                + " and p.IDREPAS = " + idRepas.ToString()
                + " and (p.REFUS = 0 or p.FORCED = 1) "
                + " and p.DATE_REPAS_RESA > " + QUAMERAFirebird.ToSQLJour(DateTime.Today));

            if (value == null)
            {
                return DateTime.Today.AddDays(1);
            }

            // .Date drops any time part, so the result is at midnight.
            return Convert.ToDateTime(value).Date;
        }

        #endregion

        #region structure de la base

        public static bool fieldExistsInTable(DataConnectionMIVENIX dataConnection, string tablename, string fieldname)
        {
            // Both checks run SQL built by QUAMERAFirebird and treat any count above zero as
            // existing.
            return dataConnection.SelectInt(QUAMERAFirebird.fieldExistsInTable_sql(tablename, fieldname)) > 0;
        }

        public static bool tableExists(DataConnectionMIVENIX dataConnection, string tablename)
        {
            return dataConnection.SelectInt(QUAMERAFirebird.tableExists_sql(tablename)) > 0;
        }

        #endregion
    }
}
