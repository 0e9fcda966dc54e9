/*
 * Keeps one process-wide list of peripherals. addPeriph skips an item whose Id already appears,
 * and only the Add itself runs under a lock.
 */
using System.Collections.Generic;

namespace MIVENIX
{
	public class PeriphList
	{
		public static List<Periph> periphs { get { return(_periphs); } }
		private static List<Periph> _periphs = new List<Periph>();
		public static void addPeriph(Periph item)
		{
			foreach(Periph p in _periphs)
			{
				if(p.Id==item.Id)
				{
					// perif existe.. on ne l'ajoute pas
					return;
				}
			}
			lock(_periphs)
			{
				_periphs.Add(item);
			}
		}
	}
}
