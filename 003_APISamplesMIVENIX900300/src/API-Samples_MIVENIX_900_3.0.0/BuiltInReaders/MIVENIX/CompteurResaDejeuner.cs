/*
 * Counts lunch reservations for the meal whose ID is idRepas. A single shared instance is created
 * on the first call to any of the three static methods and loads the lunch end time from the REPAS
 * table once. currentDateRepasResa then decides which meal date the reservations belong to, moving
 * to the next meal day once the lunch end time has passed. The two counting methods query PASSAGE
 * rows with service 4 for that date and meal.
 */
using System;
using System.Data.SqlClient;
using QUAMERA;
using System.Data;

namespace MIVENIX
{
    public class CompteurResaDejeuner
    {
        public static int idRepas = 2;
        static CompteurResaDejeuner _compteurResa = null;
        TimeSpan _endDejeunerTime = new TimeSpan(14, 0, 0);
        TimeSpan _startDejeunerTime = new TimeSpan(11, 0, 0);
        DateTime _currentDateRepasResa = DateTime.Now;
        static object lock_currentDateRepasResa = new object();

        private CompteurResaDejeuner()
        {
        }

        /// <summary>
        /// Reads HEURE_DEBUT and HEURE_FIN of the REPAS row with id idRepas, keeping only hours and
        /// minutes; an empty result throws when Rows[0] is read.
        /// </summary>
        private void loadfrombase(DataConnectionMIVENIX connection)
        {
            string strsql;

            strsql = "select HEURE_DEBUT, HEURE_FIN from REPAS where id = " + idRepas.ToString();
            DataTable dt = connection.Select(strsql);
            DateTime debut = (DateTime)dt.Rows[0][0];
            this._startDejeunerTime = new TimeSpan(debut.Hour, debut.Minute, 0);
            debut = (DateTime)dt.Rows[0][1];
            this._endDejeunerTime = new TimeSpan(debut.Hour, debut.Minute, 0);
        }

        /// <summary>
        /// Retourne le jour d'où provient les réservations de repas
        /// le repas peut être un dîner ou le lendemain après 14h
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        DateTime currentDateRepasResa(DataConnectionMIVENIX connection)
        {
            // The stored date starts as DateTime.Now. With a lunch end of 14:00, a call at 13:30
            // returns today's date, while a call at 14:05 fetches the next meal day; that later
            // date is then kept until it is reached and its own 14:00 has passed.
            if (this._currentDateRepasResa.Date <= DateTime.Now.Date) //pour changer le jour, il faut avoir passé le midi. Utilisé heure_fin du repas
            {
                if (this._endDejeunerTime < DateTime.Now.TimeOfDay)
                {
                    lock (lock_currentDateRepasResa)
                    {
                        _currentDateRepasResa = DataMIVENIXLoader.getNextJourOfRepas(connection, idRepas);
                    }
                }
            }
            return this._currentDateRepasResa;
        }

        public static int getCountResasOfDejeuner(DataConnectionMIVENIX dataconnection, bool onlyResaRestant, int prestation)
        {
            if (_compteurResa == null)
            {
                _compteurResa = new CompteurResaDejeuner();
                _compteurResa.loadfrombase(dataconnection);
            }
            DateTime dat = _compteurResa.currentDateRepasResa(dataconnection);
            // A passage counts if it was not refused or was refused but forced. With
            // onlyResaRestant, the left join keeps only reservations that no other passage refers
            // to, i.e. those not yet used. A non-zero prestation adds a filter on it.
            string strsql =
                " select count(p.id) as CountPassages "
                + " from PASSAGE p " + QUAMERAFunctions.IfThen(onlyResaRestant, " left join passage p2 on p2.reservation = p.id ","")
                + " where ((p.refus=0)or(p.refus>0 and p.forced=1)) "
                + " and p.service = 4 " //serv dejeuner
                + " and p.DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(dat)
                + QUAMERAFunctions.IfThen(prestation != 0, "and p.prestation = " + prestation.ToString(), "")
                + " and p.idrepas= " + idRepas.ToString()
                + QUAMERAFunctions.IfThen(onlyResaRestant," and p2.RESERVATION is null ","");
            
            return dataconnection.SelectInt(strsql);
        }

        public static DateTime getCurrentDateRepasResa(DataConnectionMIVENIX connection)
        {
            if (_compteurResa == null)
            {
                _compteurResa = new CompteurResaDejeuner();
                _compteurResa.loadfrombase(connection);
            }
            return _compteurResa.currentDateRepasResa(connection);
        }

        /// <summary>
        /// compte le nb de résas restantes et utilisé pour le jour du repas actuel.
        /// </summary>
        /// <param name="dataconnection"></param>
        /// <returns></returns>
        public static CompteResaInfos getCountResasRestantOfDejeuner(DataConnectionMIVENIX dataconnection)
        {
            if (_compteurResa == null)
            {
                _compteurResa = new CompteurResaDejeuner();
                _compteurResa.loadfrombase(dataconnection);
            }
            DateTime dat = _compteurResa.currentDateRepasResa(dataconnection);
            // Each reservation is joined to any passage that used it, and counts are grouped by
            // that passage's service; the group with a null service holds unused reservations.
            string strsql =
                " select count(p.id) as CountPassages , p2.service as service "
                + " from PASSAGE p "
                + " left join passage p2 on p2.reservation = p.id "
                
                + " where ((p.refus=0)or(p.refus>0 and p.forced=1)) "
                + " and p.service = 4 " //serv dejeuner
                + " and p.DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(dat)
                + " and p.idrepas= " + idRepas.ToString()
                + " group by p2.service ";

            DataTable tbl = dataconnection.Select(strsql);
            CompteurResaDejeuner.CompteResaInfos resa;
            resa.resaRestantes = 0;
            resa.resaUsed = 0;
            resa.dateRepasResa = dat;
            foreach (DataRow row in tbl.Rows)
            {
                // For groups null:5, 4:3 and 2:1, resaRestantes is 5 and resaUsed is 4, since all
                // non-null services are added together.
                if (row[1] == System.DBNull.Value)
                    resa.resaRestantes += Convert.ToInt32(row[0]);
                else
                    resa.resaUsed += Convert.ToInt32(row[0]);
            }
            return resa;
        }

        public struct CompteResaInfos
        {
            public int resaRestantes;
            public int resaUsed;
            public DateTime dateRepasResa;
        }
    }
}
