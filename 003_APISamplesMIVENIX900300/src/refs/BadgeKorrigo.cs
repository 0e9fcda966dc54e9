/*
 * Static helpers for this badge kind. getBadgeKorrigoIDCapt returns 0 unless the read starts with
 * the fixed prefix; otherwise it returns HexToDec of characters 6 to 9, with any exception also
 * giving 0.
 */
namespace MIVENIX
{
    using QUAMERA;
	
	public class BadgeKorrigo
	{
		public BadgeKorrigo()
		{
		}

		public static int getBadgeKorrigoIDCapt(string badgelu)
		{
			try
			{
				if (!badgelu.StartsWith("02 00 00 05"))
					return 0;
				return QUAMERAConvert.HexToDec(badgelu.Substring(6,4));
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
