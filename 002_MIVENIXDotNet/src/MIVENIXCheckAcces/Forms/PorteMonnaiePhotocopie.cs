/*
 * Finds or creates the PORTE_MONNAIE row that links one individual to the photocopy service for
 * the year stored in PARAMETRES_GENERAUX. When a row exists, loadFromBase copies its id,
 * prepayment and regime flags and closing balance into the public fields. When none exists, it
 * inserts a new row with a fresh id, and the other fields keep their defaults.
 */
using System;
using System.Data;

namespace MIVENIX
{
    public class PorteMonnaiePhotocopie
    {
        public long Id = 0;
        public bool prepaiement=false;
        public bool respectRegime=false;
        public float solde = 0;
        public long photocopieurIndivID;

        /// <summary>
        /// The year comes from the ANNEECOURANTE subquery, so the lookup follows whatever year is
        /// configured at call time. If several rows match, only the first is used.
        /// </summary>
        public void loadFromBase(int vIndividu, DataConnectionMIVENIX dataConnection)
        {
            string service = ((int)Service.C_Photocopie).ToString();
            DataTable table = dataConnection.Select(" select ID,PREPAIEMENT"
                + ",RESPECT_REGIME,SOLDECLOTURER"
                + " from PORTE_MONNAIE where "
                + " annee=(select ANNEECOURANTE from PARAMETRES_GENERAUX) "
                + "and individu=" + vIndividu.ToString()
                + " and service=" + service
                );
            if (table.Rows.Count == 0)
            {
                // With no existing row, getID supplies the new id. The insert fills only ID,
                // INDIVIDU and SERVICE, so prepaiement, respectRegime and solde stay false, false
                // and 0.
                this.Id = dataConnection.getID("PORTE_MONNAIE");
                string query = "insert into PORTE_MONNAIE (ID,INDIVIDU,SERVICE) "
                    + " values (" + this.Id.ToString() + "," + vIndividu.ToString() + "," + service + ")";
                dataConnection.Exec(query);
            }
            else
            {
                if (table.Rows[0]["PREPAIEMENT"] != DBNull.Value)
                {
                    this.prepaiement = (int)table.Rows[0]["PREPAIEMENT"] == 1;
                }
                if (table.Rows[0]["RESPECT_REGIME"] != DBNull.Value)
                {
                    this.respectRegime = (int)table.Rows[0]["RESPECT_REGIME"] == 1;
                }
                // Unboxing with (int) requires the ID column to hold an int value; the result is
                // then widened to long.
                this.Id = (int)table.Rows[0]["ID"];
                if (table.Rows[0]["SOLDECLOTURER"] != DBNull.Value)
                {
                    this.solde = (float)table.Rows[0]["SOLDECLOTURER"];
                }
            }
        }
    }
}
