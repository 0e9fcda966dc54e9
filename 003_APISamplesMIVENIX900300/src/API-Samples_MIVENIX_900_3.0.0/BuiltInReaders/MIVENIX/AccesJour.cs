/*
 * Holds one allowed time range, a start and an end, within a day.
 */
using System;
namespace MIVENIX
{
	public class AccesJour
	{
		public DateTime debut;
		public DateTime fin;

		public AccesJour()
		{
		}

		public AccesJour(DateTime deb, DateTime f)
		{
			this.debut = deb;
			this.fin = f;
		}
	}
}
