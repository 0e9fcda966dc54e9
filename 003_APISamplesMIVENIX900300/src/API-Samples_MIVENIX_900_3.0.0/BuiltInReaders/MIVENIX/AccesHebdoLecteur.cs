/*
 * Pairs a weekly timetable with a reader ID, read from and written as "lecteur:ID|" followed by
 * the AccesHebdo text; input without a '|' leaves the ID at 0 and no days set.
 */
using System;
namespace MIVENIX
{
	public class AccesHebdoLecteur : AccesHebdo
	{
		public int idlecteur = 0;
		public AccesHebdoLecteur()
		{
		}
		public AccesHebdoLecteur(string s)
		{
			string[] parts = s.Split(new char[]
			{
				'|'
			});
			if (parts.Length < 2)
			{
				return;
			}
			string[] lecteurInfo = parts[0].Split(new char[]
			{
				':'
			});
			this.idlecteur = int.Parse(lecteurInfo[1]);
			this.parse(parts[1]);
		}

		public override string ToString()
		{
			return "lecteur:" + this.idlecteur.ToString() + "|" + base.ToString();
		}
	}
}
