/*
 * Exposes one shared ResaControl instance whose checkResa takes a day and an individual number and
 * returns without doing anything.
 */
using System;

namespace TouchPanel
{
	internal class ResaControl
	{
		public static ResaControl singleton = new ResaControl();
		
		public void checkResa(DateTime jourReserved, int individu)
		{
		}
	}
}
