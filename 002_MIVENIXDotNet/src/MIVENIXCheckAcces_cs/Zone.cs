/*
 * Loads the anti-passback settings of the zone a reader belongs to and checks whether an
 * individual may pass. An individual fails the check after reaching the allowed number of accepted
 * passages through readers of the same direction in that zone within the configured delay.
 * createFromlecteur must supply the Zone that checkATB then uses.
 */
namespace MIVENIX
{
    using QUAMERA;
    using System.Data;

    public class Zone
    {

        public int zoneID;
        public int ATBdelaySec;
        public int ATBNpassagesMax;
        public bool entree;


        public static Zone createFromlecteur(int idLecteur, DMISQLInterface data)
        {
            DataTable dt = data.Select("select z.id as zoneID, z.ATB_DELAY_SEC , z.ATB_NPASSAGESMAX, l.ENTREE from LECTEUR l join ZONE z on l.zone = z.id "
                        + " where l.id=" + idLecteur.ToString());

            if (dt.Rows.Count > 0)
            {
                Zone z = new Zone();


                DataRow row = dt.Rows[0];
                z.zoneID = row.getInt("zoneID");
                z.ATBdelaySec = row.getInt("ATB_DELAY_SEC");
                z.ATBNpassagesMax = row.getInt("ATB_NPASSAGESMAX");
                z.entree = row.getInt("entree") == 1;

                return z;
            }

            // Returns null when the reader is unknown or has no zone.
            return null;
        }

        public bool checkATB(int individu, int prestation, DMISQLInterface data)
        {

            // A zero count or zero delay disables anti-passback, so the check always passes.
            if (ATBNpassagesMax == 0 || ATBdelaySec == 0)
            {
                return true;
            }

            // Only individuals whose regime has ANTI_PASS_BACK = 1 are counted. Only today's
            // passages for the same prestation whose time difference from now is below ATBdelaySec
            // count.
            int n = data.SelectInt("select count(*) from passage p "
                        + " join lecteur l on l.id = p.LECTEUR and l.ENTREE = " + QUAMERAConvert.boolToInt(entree).ToString()
                        + " join INDIVIDU i on p.individu = i.id "
                        + " join REGIME r on r.id = i.regime and r.ANTI_PASS_BACK = 1 "
                        + " join zone z on z.id = l.zone and z.id = " + zoneID.ToString()
                        + " where "
                        + " p.individu = " + individu.ToString()
                        + " and p.prestation = " + prestation.ToString()
                        + " and (p.refus=0 or p.forced=1) "
                        + " and p.JOUR = CURRENT_DATE and(CURRENT_TIME - cast(p.HEURE as time)) < " + ATBdelaySec.ToString()
                        );

            // Passes while fewer than the maximum. With ATBNpassagesMax 1 and one recent passage,
            // it returns false.
            return (n < ATBNpassagesMax);

        }

    }
}
