/*
 * Holds passage counts for a reader, a service and a counter, plus a meal label, exchanged as
 * comma-separated text.
 */
using System;
namespace MIVENIX
{
	public class CountPassage
	{
		public int countPassageOnReader;
		public int countPassageOnService;
		public int countPassageOnCompteur = -1;
		public object repasDes = "";

		public CountPassage()
		{
		}

		/// <summary>
		/// "3,10" gives reader 3, service 10, counter -1 and an empty label; a third field that is
		/// not an integer gives 0 rather than -1.
		/// </summary>
		public static CountPassage countPassageFromString(string value)
		{
			string[] c = value.Split(new char[]{','});
			CountPassage tmp = new CountPassage();
			try
			{
				tmp.countPassageOnReader = int.Parse(c[0]);
			}
			catch
			{
				tmp.countPassageOnReader = 0;
			}
			try
			{
				tmp.countPassageOnService = int.Parse(c[1]);
			}
			catch
			{
				tmp.countPassageOnService = 0;
			}
			if (c.Length > 2)
			{
				try
				{
					tmp.countPassageOnCompteur = int.Parse(c[2]);
				}
				catch
				{
					tmp.countPassageOnCompteur = 0;
				}
			}
			if (c.Length > 3)
			{
				tmp.repasDes = c[3];
			}
			return tmp;
		}

		/// <summary>
		/// A null label leaves the text ending with a comma, e.g. "3,10,-1,".
		/// </summary>
		public override string ToString()
		{
			return this.countPassageOnReader.ToString() + "," + this.countPassageOnService.ToString() + "," + this.countPassageOnCompteur.ToString() + "," + (this.repasDes != null ? this.repasDes.ToString() : null);
		}
	}
}
