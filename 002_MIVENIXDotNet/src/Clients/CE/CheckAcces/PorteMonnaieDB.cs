/*
 * Finds the PORTE_MONNAIE row for an individual, service and period, creates it when absent, and
 * returns its id.
 */
using System;
using QUAMERA;

namespace MIVENIX
{
    public class PorteMonnaieDB
    {
        public static int getPorteMonnaieID(DataConnectionMIVENIX dataConnection, int IndividuId, int ServiceId, int SousServiceId, int Trimestre, int Annee)
        {
            string t_whereCondition;

            // Service 1 is keyed by sub-service and trimester as well as year. Services 2 and 5
            // are yearly, so their sub-service and trimester are zeroed and stored as NULL through
            // NullIfZero. Any other service throws.
            switch (ServiceId)
            {
                case 1:
                    t_whereCondition = " Individu = " + IndividuId + " and Service = " + ServiceId + " and Sous_Service = " + SousServiceId + " and trimestre=" + Trimestre + " and Annee=" + Annee;
                    break;
                case 5:
                    t_whereCondition = " Individu = " + IndividuId + " and Service = " + ServiceId + " and Annee=" + Annee;
                    SousServiceId = 0;
                    Trimestre = 0;
                    break;
                case 2:
                    t_whereCondition = " Individu = " + IndividuId + " and Service = " + ServiceId + " and Annee=" + Annee;
                    SousServiceId = 0;
                    Trimestre = 0;
                    break;
                default:
                    throw new Exception("Service non traité");
            }

            object t_id = dataConnection.SelectValue("select id from PORTE_MONNAIE where " + t_whereCondition);
            if (t_id != null)
                return (int)t_id;

            // With no match, a new id comes from getID and the row is inserted with PREPAIEMENT
            // and RESPECT_REGIME set to 1; a zero year would also be stored as NULL.
            long t_newID = dataConnection.getID("porte_monnaie");

            dataConnection.Exec("insert into PORTE_MONNAIE (id,individu,service,sous_service,trimestre,annee,PREPAIEMENT,RESPECT_REGIME) values (" + t_newID + "," + IndividuId + "," + ServiceId + "," + QUAMERAFirebird.NullIfZero(SousServiceId) + "," + QUAMERAFirebird.NullIfZero(Trimestre) + "," + QUAMERAFirebird.NullIfZero(Annee) + ",1,1)");
            return (int)t_newID;
        }
    }
}
