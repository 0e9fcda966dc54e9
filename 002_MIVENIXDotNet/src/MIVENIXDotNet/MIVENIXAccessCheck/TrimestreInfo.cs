/*
 * Loads ANNEECOURANTE and TRIMESTRECOURANT from PARAMETRES_GENERAUX, then reads that period's
 * dates from the columns DEBUTT<n> and FINT<n>; for example, trimestre 2 reads DEBUTT2 and FINT2.
 * The static trimestreInfo is the shared instance that PorteMonnaieForfait reads.
 */
using System;
using System.Linq;

namespace MIVENIX
{
    public class TrimestreInfo
    {
        public static TrimestreInfo trimestreInfo;

        public int annee;
        public int trimestre;
        public int NJours;

        public DateTime Debut;
        public DateTime Fin;

        public void LoadFromBase(DataConnectionMIVENIX dataConnection)
        {

            // Each value comes from its own query and is cast directly, so a result that is not a
            // boxed value of the expected type throws instead of defaulting.
            annee = (int)dataConnection.SelectValue("select ANNEECOURANTE from PARAMETRES_GENERAUX");
            trimestre = (int)dataConnection.SelectValue("select TRIMESTRECOURANT from PARAMETRES_GENERAUX");

            Debut = (DateTime)dataConnection.SelectValue("select DEBUTT" + trimestre.ToString() + " from PARAMETRES_GENERAUX");
            Fin = (DateTime)dataConnection.SelectValue("select FINT" + trimestre.ToString() + " from PARAMETRES_GENERAUX");
        }

        public TrimestreInfo(DataConnectionMIVENIX dataConnection,bool DoLoadfrombase)
        {
            // With DoLoadfrombase false, every field keeps its default and dataConnection is not
            // used.
            if (DoLoadfrombase)
                LoadFromBase(dataConnection);
        }
    }
}
