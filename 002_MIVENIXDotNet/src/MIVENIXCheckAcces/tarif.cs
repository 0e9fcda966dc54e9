using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// class pour la classe TARIF hors dataset tarif du OCSLIB3
    /// </summary>
    public class Tarif
    {
        /// <summary>
        /// Key of the TARIF row; loadFromRow reads ID, PRESTATION and REGIME with hard int casts,
        /// so these columns must be non-null integers.
        /// </summary>
        public int id;

        public int Prestation;
        public int regime;

        /// <summary>
        /// valeur du champ FORFAIT_TICKET qui peut etre : 0 = simple 1 = forfait et 2 = ticket
        /// </summary>
        public bool Forfait;
        public bool Prepaiement;

        /// <summary>
        /// champ PREPAIEMENT==false et ce champ est a true
        /// le postpaiement n'est pas debite si le regime a le prelevement
        /// </summary>
        public bool PostPaiementIfPrelevement;

        /// <summary>
        /// PostPaiementIfPrelevement wins over Prepaiement: if both are true, the result is still
        /// postpaiement_if_prelevement. nonDefini is never returned here.
        /// </summary>
        public PaiementType paiementType
        {
            get
            {
                if (PostPaiementIfPrelevement) return PaiementType.postpaiement_if_prelevement;
                else if (!Prepaiement)
                    return PaiementType.postpaiement;

                return PaiementType.prepaiement;
            }
        }


        public bool debitResa = false;

        public int NJoursSemaine = 0;

        /// <summary>
        /// Starts with all seven days unchecked, so resaBloquant is false for every day until a
        /// DAYS_RESA_BLOQUANT value is loaded.
        /// </summary>
        private DaysCheck daysResa_ = new DaysCheck();

        /// <summary>
        /// renvoie true si la day pass en  paramatere est checker 
        /// </summary>
        /// <param name="aDay"></param>
        /// <returns></returns>
        public bool resaBloquant(DateTime aDay)
        {
            return daysResa_.dayofWeekIsChecked(aDay);
        }

      
        public decimal Montant;

        /// <summary>
        /// deduction en fonction du quotient familial
        /// </summary>
        public bool useQuotientfamilial;

        public bool boissonAdd;


        public enum PaiementType
        {
            postpaiement, prepaiement, postpaiement_if_prelevement, nonDefini
        }

        
        /// <summary>
        /// Charge les tarifs d'un individu pour un trimestre donné
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="vtrimestre"></param>
        /// <param name="individu"></param>
        /// <param name="vprestation"></param>
        public void LoadFromBase_individu(DataConnectionMIVENIX dataConnection, int vtrimestre, int individu, int vprestation)
        {
            // The quarter picks the amount column, e.g. vtrimestre 3 reads Tarif3. It is aliased
            // as tarif so loadFromRow finds it under one name for any quarter.
            string sql = "SELECT Tarif" + vtrimestre + " as tarif, t.*  from TARIF t " +
                " join individu i on i.regime = t.regime " +
                " where i.id = " +  individu +
                " and t.prestation=" + vprestation;

            // If several tarifs match, only the first row returned is loaded.
            loadFromBase(dataConnection, sql);
        }

        /// <summary>
        /// Charge les tarifs pour un regime donné et un trimestre donné
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="vtrimestre"></param>
        /// <param name="vregime"></param>
        /// <param name="vprestation"></param>
        public void LoadFromBase(DataConnectionMIVENIX dataConnection, int vtrimestre, int vregime, int vprestation)
        {
            string sql = "SELECT Tarif" + vtrimestre + " as tarif, t.*  from TARIF t  where t.REGIME=" + vregime + " and prestation=" + vprestation;

            loadFromBase(dataConnection, sql);
        }


        /// <summary>
        /// charge les Tarifs pour un ID de tarit donné avec un trimestre donné
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="Tarifid"></param>
        /// <param name="vtrimestre"></param>
        public void loadFromBase(DataConnectionMIVENIX dataConnection, int Tarifid, int vtrimestre)
        {
            string sql = "SELECT Tarif" + vtrimestre + " as tarif, t.*  from TARIF t  where t.id=" + Tarifid;

            loadFromBase(dataConnection, sql);
        }

        private void loadFromBase(DataConnectionMIVENIX dataConnection, string sql)
        {
            DataTable t;

            t = dataConnection.Select(sql);
            // A missing tarif is reported as AccesException Tarif_Indisponible, never as a default
            // Tarif.
            if (t == null || t.Rows.Count == 0)
                throw (new AccesException(codeAcces.Tarif_Indisponible));

            loadFromRow(t.Rows[0]);


        }

        #region Load for list
        private void loadFromRow(DataRow r)
        {
            id = (int)r["ID"];
            Prestation = (int)r["PRESTATION"];

            regime = (int)r["REGIME"];

            // Null columns leave the field as it was, so reloading an existing instance keeps
            // earlier values. Forfait is true only for 1; ticket (2) and simple (0) both give
            // false.
            if (r["FORFAIT_TICKET"] != DBNull.Value)
                Forfait = ((int)r["FORFAIT_TICKET"]) == 1;

            if (r["PREPAIEMENT"] != DBNull.Value) Prepaiement = (int)r["PREPAIEMENT"] == 1;

            // Checked for presence because the column list in getTarifsRestoIndividu omits it.
            // Rows loaded there keep this flag false.
            if (r.Table.Columns.Contains("POSTPAIEMENT_IF_PRELEV") && !r.IsNull("POSTPAIEMENT_IF_PRELEV"))
                PostPaiementIfPrelevement = (int)r["POSTPAIEMENT_IF_PRELEV"] == 1;


            // DEBIT_RESA, NB_JOUR_SEM and DAYS_RESA_BLOQUANT are read without a presence check, so
            // every query feeding loadFromRow must select them.
            if (r["DEBIT_RESA"] != DBNull.Value) debitResa = (int)r["DEBIT_RESA"] == 1;

            if (r["NB_JOUR_SEM"] != DBNull.Value) NJoursSemaine = (int)r["NB_JOUR_SEM"];

            // The amount column must come back as decimal for this cast to succeed.
            if (r["Tarif"] != DBNull.Value) Montant = (decimal)r["Tarif"];

            if (r["DAYS_RESA_BLOQUANT"] != DBNull.Value) daysResa_.fromString(r["DAYS_RESA_BLOQUANT"].ToString());


            if (r.Table.Columns.Contains("USE_QUOTIENT_FAMILIAL") && !r.IsNull("USE_QUOTIENT_FAMILIAL"))
                useQuotientfamilial = (int)r["USE_QUOTIENT_FAMILIAL"] == 1;

            // Needs CheckAccesGeneralParams.generalParams to be assigned before any tarif is
            // loaded, or this access throws a NullReferenceException.
            if (CheckAccesGeneralParams.generalParams.boissonAdd)
                boissonAdd = r.getbool_ifNotNullAndExists("boissonadd", false);

        }

        /// <summary>
        /// Seven flags; the day numbered n by DayOfWeekToInt is stored at index n - 1.
        /// </summary>
        internal class DaysCheck
        {

            /// <summary>
            /// retourné la chaine composé de 7  0 et 1 chaque char correspond pour chaque jour de la semaine à 1 si checker 0 sinon
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string result = "";
                for (int i = daysCheck.GetLowerBound(0); i <= daysCheck.GetUpperBound(0); i++)
                {
                    if (daysCheck[i]) result += "1";
                    else result += "0";
                }

                return result;
            }

            /// <summary>
            /// rempli le tableau des jours check à partir de la chaine de caractère passé en paramétre les jours are en int
            /// le pemier jour de la semaine 1 et le suivant 2 ...
            /// </summary>
            /// <param name="value"></param>
            public void fromString(string value)
            {
                // Any length other than 7, including empty, clears every day. Any character other
                // than '1' counts as unchecked, e.g. "1000001" checks days 1 and 7 only.
                if (value.Length != 7)
                {
                    setAlldaysChecked(false);
                    return;

                }

                for (int i = 0; i < value.Length; i++)
                {
                    daysCheck[i] = value[i] == '1';
                }

            }

            public void setAlldaysChecked(bool value)
            {
                for (int i = daysCheck.GetLowerBound(0); i <= daysCheck.GetUpperBound(0); i++)
                {
                    daysCheck[i] = value;
                }
            }


            /// <summary>
            /// renvoi la valeur checker ou non pour une day donné
            /// </summary>
            /// <param name="adate"></param>
            /// <returns></returns>
            public bool dayofWeekIsChecked(DateTime adate)
            {
                int day = QUAMERADateTime.DayOfWeekToInt(adate);

                // Out-of-range day numbers answer false instead of indexing outside the array.
                if ((day > 7) || (day < 1)) return false;

                return daysCheck[day - 1];

            }

            private bool[] daysCheck = new bool[7];

        }

        #endregion



        /// <summary>
        /// Retourne un tableau des tarifs d'un individu pour un trimestre donné 
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="individu"></param>
        /// <param name="vtrimestre"></param>
        /// <returns></returns>
        public static List<Tarif> getTarifsRestoIndividu(DataConnectionMIVENIX dataConnection, int individu, int vtrimestre)
        {
            List<Tarif> result = new List<Tarif>();


            // Unlike the hasTarif methods, this query has no year filter. REGIME comes from
            // individu, which the join makes equal to t.regime. An empty result gives an empty
            // list.
            string sql = "SELECT t.ID ,Tarif" + vtrimestre + " as tarif, t.PRESTATION, i.REGIME , t.PREPAIEMENT, t.FORFAIT_TICKET, NB_JOUR_SEM, DEBIT_RESA , DAYS_RESA_BLOQUANT  from TARIF t " +
                " join individu i on i.regime = t.regime " +
                " where i.id = " + individu;

            DataTable t = dataConnection.Select(sql);

            foreach (DataRow row in t.Rows)
            {
                Tarif aTarif = new Tarif();

                aTarif.loadFromRow(row);

                result.Add(aTarif);

            }

            return result;

        }
        /// <summary>
        /// Renvoi true si l'individu a au moins un tarif pour prestation de ticket 
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="individu"></param>
        /// <returns></returns>
        public static bool hasTarifTicket(DataConnectionMIVENIX dataConnection, int individu)
        {
            return hasTarifTicketForfait(dataConnection, individu, 2);
        }

        /// <summary>
        /// renvoi true si l'individu a aumoin un tarif pour le service forfait
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="individu"></param>
        /// <returns></returns>
        public static bool hasTarifForfait(DataConnectionMIVENIX dataConnection, int individu)
        {
            return hasTarifTicketForfait(dataConnection, individu, 1);
        }


        /// <summary>
        /// sous_service is compared with FORFAIT_TICKET and limited to service 1 and the current
        /// year from PARAMETRES_GENERAUX. Because of the &gt; 0 test, a tarif whose id is 0 or less
        /// would not count.
        /// </summary>
        private static bool hasTarifTicketForfait(DataConnectionMIVENIX dataConnection, int individu,int sous_service)
        {
            string sql = " select t.id from TARIF t "+
                " join PRESTATION p on t.PRESTATION = p.id " +
                " join INDIVIDU i on t.REGIME = i.REGIME " +
                " where t.forfait_ticket = " + sous_service +
                " and  p.service=1 " +
                " and annee = (select ANNEECOURANTE from PARAMETRES_GENERAUX) " +
                " and i.id="+ individu;

            return dataConnection.SelectInt(sql) > 0;
        }


        /// <summary>
        /// renvoi la valeur du champ forfait-ticket renvoi -1 si rien trouve 0 = simple 1 = forfait 2 = ticket
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="individu"></param>
        /// <param name="prestationID"></param>
        /// <returns></returns>
        public static int getTarifTicketForfaitOfPrestation(DataConnectionMIVENIX dataConnection, int individu, int prestationID)
        {
            string sql = " select t.FORFAIT_TICKET from TARIF t " +
                " join PRESTATION p on t.PRESTATION = p.id " +
                " join INDIVIDU i on t.REGIME = i.REGIME " +
                " where " +
                " t.prestation = " + prestationID +
                " and annee = (select ANNEECOURANTE from PARAMETRES_GENERAUX) " +
                " and i.id=" + individu;

            return dataConnection.SelectInt(sql);
        }


        /// <summary>
        /// Renvoi true si l'individu a au moins un tarif pour la cafet 
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="individu"></param>
        /// <returns></returns>
        public static bool hasTarifCafet(DataConnectionMIVENIX dataConnection, int individu)
        {

            // Same pattern as hasTarifTicketForfait, but limited to service 5 with no
            // FORFAIT_TICKET filter.
            string sql = " select t.id from TARIF t " +
                " join PRESTATION p on t.PRESTATION = p.id " +
                " join INDIVIDU i on t.REGIME = i.REGIME " +
                " where " +
                " p.service= " + 5 +
                " and t.annee = (select ANNEECOURANTE from PARAMETRES_GENERAUX) " +
                " and i.id=" + individu;

            return dataConnection.SelectInt(sql) > 0;


        }


 
    }
}
