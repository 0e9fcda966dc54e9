/*
 * Holds timetables for several readers, parsed from and written as entries joined with '['; parse
 * skips empty pieces, so the trailing '[' that ToString adds is harmless.
 */
using System;
using System.Collections.Generic;
namespace MIVENIX
{
	public class AccesHebdoLecteurList
	{
        public List<AccesHebdoLecteur> list = new List<AccesHebdoLecteur>();
        public AccesHebdoLecteurList()
		{
		}
		public AccesHebdoLecteurList(string s)
		{
			this.parse(s);
		}
		/// <summary>
		/// Only the first entry with a matching reader ID is checked; a reader with no entry is
		/// denied.
		/// </summary>
		public bool jourHeureOpenOnLecteur(DateTime jourheure, int lecteur)
		{
			foreach (AccesHebdoLecteur current in this.list)
			{
				if (current.idlecteur == lecteur)
				{
					return current.OK(jourheure);
				}
			}
			return false;
		}
		public void parse(string s)
		{
			string[] elements = s.Split(new char[]
			{
				'['
			});
			for (int i = 0; i < elements.Length; i++)
			{
				string lecteurStr = elements[i];
				if (lecteurStr != string.Empty)
				{
					AccesHebdoLecteur item = new AccesHebdoLecteur(lecteurStr);
					this.list.Add(item);
				}
			}
		}

		public override string ToString()
		{
			string str = "";
			for (int i = 0; i < this.list.Count; i++)
			{
				if (this.list[i] != null)
				{
					str += this.list[i].ToString();
					str += "[";
				}
			}
			return str;
		}
	}
}
