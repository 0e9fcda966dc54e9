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
			string[] array = s.Split(new char[]
			{
				'|'
			});
			if (array.Length < 2)
			{
				return;
			}
			string[] array2 = array[0].Split(new char[]
			{
				':'
			});
			this.idlecteur = int.Parse(array2[1]);
			this.parse(array[1]);
		}

		public override string ToString()
		{
			return "lecteur:" + this.idlecteur.ToString() + "|" + base.ToString();
		}
	}
}
