/*
 * Loads one individual's photocopy figures for a prestation and computes what a consumption costs.
 * loadFrombase reads the PorteMonnaiePhotocopie balance and makes sure a PHOTOCOPIEUR_INDIV row
 * exists. It then resolves the tariff through the individual's regime and reads the free count,
 * the unit price and the prepayment flag. The Get… methods split NombreConso into free and paid
 * copies and price the paid part. NombreConso is never set here, so callers must assign it before
 * using those methods.
 */
using System;

namespace MIVENIX
{
    public class PhotocopiePassage
    {

        /// <summary>
        /// Nobre de tirage facturé
        /// </summary>
        public int NombreConso;
        /// <summary>
        /// Nombre de tirage gratuit restant
        /// </summary>
        public int GratuitRestant;
        /// <summary>
        /// Cout unitaire d'un tirage payant
        /// </summary>
        public  double MontantUnitaire;
        /// <summary>
        /// Nombre de tirage payant restant
        /// </summary>
        public int PayantRestant;

        public bool Prepaiement;

        public long photocopieurIndivID;

        /// <summary>
        /// Example: with 5 free copies left, 8 consumed and a unit price of 0.10, there are 3 paid
        /// copies costing 0.30.
        /// </summary>
        public double getMontantConso()
        {
            return  GetPayantConso() * MontantUnitaire;
        }

        public int GetGratuitConso()
        {
            // Free copies used are the smaller of NombreConso and GratuitRestant, and 0 when none
            // remain.
            if (GratuitRestant > 0)
            {
                if (GratuitRestant > NombreConso) return NombreConso;
                return GratuitRestant;
            }
            return 0;
        }

        public int GetPayantConso()
        {
            return NombreConso - GetGratuitConso() ;
        }

        public int getNombreRestant(bool withConso)
        {
            // Total copies remaining, free plus paid ones the balance covers, optionally minus
            // those just consumed; e.g. 5 + 20 - 8 = 17.
            int res = 0;
            res = GratuitRestant + PayantRestant;
            if (withConso)
                res -= NombreConso;
            return res;
        }

        public PorteMonnaiePhotocopie PM;

        public void loadFrombase(int vIndividu,int vPrestation,DataConnectionMIVENIX dataConnection)
        {
             PM = new PorteMonnaiePhotocopie();
             PM.loadFromBase(vIndividu,dataConnection);
             loadPhotocopieurIndivID(vIndividu,vPrestation,dataConnection);

             System.Data.DataTable dt = dataConnection.Select(" SELECT  t.ID from TARIF t  join INDIVIDU i on t.REGIME = i.REGIME  where i.id  = " + vIndividu.ToString() + " and prestation ="+ vPrestation.ToString());
             // A missing tariff throws AccesException with Tarif_Indisponible. By then PM and
             // photocopieurIndivID are already set, but the count, price and prepayment fields are
             // left untouched.
             if (dt.Rows.Count == 0) throw new AccesException(codeAcces.Tarif_Indisponible);
             int idTarif = (int)dt.Rows[0]["ID"];

             dt = dataConnection.Select(" select GRATUITRESTANT, TARIFUNITAIRE, PREPAIEMENT from  R_PHOTOCOPIEUR_INDIV(" + vIndividu.ToString() + "," + idTarif.ToString() + ")");
             if (dt.Rows.Count == 0) throw new AccesException(codeAcces.Tarif_Indisponible);

             // A NULL column keeps the field's previous value instead of resetting it.
             if (dt.Rows[0]["GRATUITRESTANT"] != System.DBNull.Value )
                    GratuitRestant = (int)dt.Rows[0]["GRATUITRESTANT"];

             if (dt.Rows[0]["TARIFUNITAIRE"] != System.DBNull.Value )
                    MontantUnitaire = Decimal.ToDouble((decimal)dt.Rows[0]["TARIFUNITAIRE"]);

             // Counts the paid copies the balance can cover, rounded down; a balance of 2.45 at
             // 0.10 gives 24. Both operands of & are evaluated, and a zero price or a non-positive
             // balance gives 0.
             if (MontantUnitaire != 0 &  PM.solde > 0)
                    PayantRestant = (int)System.Math.Floor(PM.solde / MontantUnitaire);
             else
                    PayantRestant = 0;

             // A NULL PREPAIEMENT column counts as prepaid; otherwise only the value 1 does.
             bool prepPhotocopieur = true;
             if (dt.Rows[0]["PREPAIEMENT"] != System.DBNull.Value)
                    prepPhotocopieur = ((int)dt.Rows[0]["PREPAIEMENT"] == 1);
             // When PM follows the regime, the tariff's flag decides; otherwise PM's own
             // prepaiement flag decides.
             Prepaiement = ((PM.respectRegime && prepPhotocopieur) || (!PM.respectRegime && PM.prepaiement));

        }

        private void loadPhotocopieurIndivID(int vIndividu, int vPrestation, DataConnectionMIVENIX dataConnection)
        {
            object o = dataConnection.SelectValue("select id from PHOTOCOPIEUR_INDIV where INDIVIDU=" + vIndividu.ToString() + " and prestation=" + vPrestation.ToString());
            // An existing row's id is reused. Otherwise a new id comes from getID and a row is
            // inserted, so repeated loads for the same individual and prestation find that row
            // again.
            if (o != null) { photocopieurIndivID = (int)o; return; }
            photocopieurIndivID = dataConnection.getID("PHOTOCOPIEUR_INDIV");
            string req = "insert into PHOTOCOPIEUR_INDIV (id,individu,prestation) values (" + photocopieurIndivID.ToString() + "," + vIndividu.ToString() + "," + vPrestation.ToString()+")";
            dataConnection.Exec(req);
        }
    }
}
