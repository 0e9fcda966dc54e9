/*
 * getBadgeKorrigoIDCapt returns 0 unless the first 11 characters are exactly "02 00 00 05". It
 * then converts the four characters from index 6 with HexToDec, and any exception also gives 0.
 */
namespace MIVENIX
{
    public class BadgeKorrigo
    {
        public static int getBadgeKorrigoIDCapt(string badgelu)
        {
            try
            {
                string idCapteur = badgelu.Substring(0, 11);
                if (idCapteur != "02 00 00 05")
                {
                    return 0;
                }
                string badge = badgelu.Substring(6,4);
                return QUAMERA.QUAMERAConvert.HexToDec(badge);
            }
            catch
            {
                return 0;
            }
        }

        public static bool isBadgeKorrigo(string val)
        {
            return true;
        }
    }
}
