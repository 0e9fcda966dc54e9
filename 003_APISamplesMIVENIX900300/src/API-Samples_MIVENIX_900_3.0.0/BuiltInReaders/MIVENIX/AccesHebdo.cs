/*
 * Stores a weekly access timetable as one list of allowed time ranges per weekday, plus one list
 * for public holidays. parse fills the lists from text shaped like "lun,A-B,C-D/sam,E-F", where
 * segments are split on '/', fields on ',' and each range on '-'. ToString writes the same shape
 * back. OK takes a date and time, picks the list for its weekday and tests the time of day against
 * each range. A day whose list is null denies access. parse only assigns the days it finds, so
 * calling it on an instance that already holds data merges the two timetables.
 */
using System;
using System.Collections.Generic;
using QUAMERA;
namespace MIVENIX
{
	public class AccesHebdo
	{
		public List<AccesJour> lundi;
		public List<AccesJour> mardi;
		public List<AccesJour> mercredi;
		public List<AccesJour> jeudi;
		public List<AccesJour> vendredi;
		public List<AccesJour> samedi;
		public List<AccesJour> dimanche;
		public List<AccesJour> ferie;
		/// <summary>
		/// Maps the weekday number to its list: 1 to 7 select lundi through dimanche, 8 selects
		/// ferie, and any other value gives null, which inHeures treats as closed.
		/// </summary>
		private List<AccesJour> getAJ(int JourOfWeekLundi1)
		{
			switch (JourOfWeekLundi1)
			{
			case 1:
				return this.lundi;
			case 2:
				return this.mardi;
			case 3:
				return this.mercredi;
			case 4:
				return this.jeudi;
			case 5:
				return this.vendredi;
			case 6:
				return this.samedi;
			case 7:
				return this.dimanche;
			case 8:
				return this.ferie;
			default:
				return null;
			}
		}
		/// <summary>
		/// Checks only the holiday list and ignores the weekday, so callers must decide for
		/// themselves that a date is a holiday before using this instead of OK.
		/// </summary>
		public bool OKferie(DateTime jourHeure)
		{
			return this.ferie != null && this.inHeures(this.ferie, jourHeure);
		}
		/// <summary>
		/// Returns true as soon as one range contains the time of day. Both ends are inclusive and
		/// the date parts of debut, fin and the tested value are ignored.
		/// </summary>
		private bool inHeures(List<AccesJour> AJs, DateTime Jourheure)
		{
			if (AJs == null)
			{
				return false;
			}
			foreach (AccesJour current in AJs)
			{
				// A range that crosses midnight (debut later than fin, e.g. 22:00-02:00) never
				// matches, because no time of day is both at or after 22:00 and at or before
				// 02:00.
				if (current.debut.TimeOfDay <= Jourheure.TimeOfDay && current.fin.TimeOfDay >= Jourheure.TimeOfDay)
				{
					return true;
				}
			}
			return false;
		}
		public bool OK(DateTime jourHeure)
		{
			// Holidays are never consulted here unless DayOfWeek_Lundi1 returns 8.
			List<AccesJour> s = this.getAJ(QUAMERADateTime.DayOfWeek_Lundi1(jourHeure));
			return this.inHeures(s, jourHeure);
		}
		public AccesHebdo()
		{
		}
		public AccesHebdo(string s)
		{
			this.parse(s);
		}
		/// <summary>
		/// For "lun,A-B,C-D/sam,E-F" this gives lundi two ranges and samedi one, and leaves the
		/// other days as they were. A later segment with the same day code replaces the earlier
		/// list.
		/// </summary>
		public void parse(string s)
		{
			string[] jours = s.Split(new char[]
			{
				'/'
			});
			for (int j = 0; j < jours.Length; j++)
			{
				string jourStr = jours[j];
				string[] champs = jourStr.Split(new char[]
				{
					','
				});
				// A segment with only a day code and no ranges (e.g. "mar") is skipped, so that
				// day keeps its previous list, which is null on a fresh instance.
				if (champs.Length != 0 && champs.Length > 1)
				{
					// The list is attached to its day field before it is filled; the loop below
					// adds ranges to that same instance.
					List<AccesJour> list = new List<AccesJour>();
					string codeJour = champs[0];
					if (codeJour != null)
					{
						if (!(codeJour == "lun"))
						{
							if (!(codeJour == "mar"))
							{
								if (!(codeJour == "mer"))
								{
									if (!(codeJour == "jeu"))
									{
										if (!(codeJour == "ven"))
										{
											if (!(codeJour == "sam"))
											{
												if (!(codeJour == "dim"))
												{
													// An unrecognised day code matches no branch, so its
													// list is built below but stored nowhere and is
													// discarded.
													if (codeJour == "ferie")
													{
														this.ferie = list;
													}
												}
												else
												{
													this.dimanche = list;
												}
											}
											else
											{
												this.samedi = list;
											}
										}
										else
										{
											this.vendredi = list;
										}
									}
									else
									{
										this.jeudi = list;
									}
								}
								else
								{
									this.mercredi = list;
								}
							}
							else
							{
								this.mardi = list;
							}
						}
						else
						{
							this.lundi = list;
						}
					}
					for (int k = 1; k < champs.Length; k++)
					{
						string mot = champs[k];
						// A range with no '-' leaves heures with one element, and reading
						// heures[1] throws IndexOutOfRangeException, which aborts the whole parse
						// with the earlier days already assigned.
						string[] heures = mot.Split(new char[]
						{
							'-'
						});
						AccesJour item = new AccesJour();
						item.debut = QUAMERADateTime.fromHeureStr(heures[0]);
						item.fin = QUAMERADateTime.fromHeureStr(heures[1]);
						list.Add(item);
					}
				}
			}
		}
		/// <summary>
		/// Emits days in fixed order lun to ferie, each followed by '/', so the result ends with
		/// '/'. A non-null empty list is written as just "lun/", which parse skips, so after a
		/// round trip that day becomes null rather than empty.
		/// </summary>
		public override string ToString()
		{
			string str = "";
			if (this.lundi != null)
			{
				List<AccesJour> list = this.lundi;
				str += "lun";
				foreach (AccesJour current in list)
				{
					str = str + "," + QUAMERADateTime.toStringHeure(current.debut) + "-" + QUAMERADateTime.toStringHeure(current.fin);
				}
				str += "/";
			}
			if (this.mardi != null)
			{
				List<AccesJour> list2 = this.mardi;
				str += "mar";
				foreach (AccesJour current2 in list2)
				{
					str = str + "," + QUAMERADateTime.toStringHeure(current2.debut) + "-" + QUAMERADateTime.toStringHeure(current2.fin);
				}
				str += "/";
			}
			if (this.mercredi != null)
			{
				List<AccesJour> list3 = this.mercredi;
				str += "mer";
				foreach (AccesJour current3 in list3)
				{
					str = str + "," + QUAMERADateTime.toStringHeure(current3.debut) + "-" + QUAMERADateTime.toStringHeure(current3.fin);
				}
				str += "/";
			}
			if (this.jeudi != null)
			{
				List<AccesJour> list4 = this.jeudi;
				str += "jeu";
				foreach (AccesJour current4 in list4)
				{
					str = str + "," + QUAMERADateTime.toStringHeure(current4.debut) + "-" + QUAMERADateTime.toStringHeure(current4.fin);
				}
				str += "/";
			}
			if (this.vendredi != null)
			{
				List<AccesJour> list5 = this.vendredi;
				str += "ven";
				foreach (AccesJour current5 in list5)
				{
					str = str + "," + QUAMERADateTime.toStringHeure(current5.debut) + "-" + QUAMERADateTime.toStringHeure(current5.fin);
				}
				str += "/";
			}
			if (this.samedi != null)
			{
				List<AccesJour> list6 = this.samedi;
				str += "sam";
				foreach (AccesJour current6 in list6)
				{
					str = str + "," + QUAMERADateTime.toStringHeure(current6.debut) + "-" + QUAMERADateTime.toStringHeure(current6.fin);
				}
				str += "/";
			}
			if (this.dimanche != null)
			{
				List<AccesJour> list7 = this.dimanche;
				str += "dim";
				foreach (AccesJour current7 in list7)
				{
					str = str + "," + QUAMERADateTime.toStringHeure(current7.debut) + "-" + QUAMERADateTime.toStringHeure(current7.fin);
				}
				str += "/";
			}
			if (this.ferie != null)
			{
				List<AccesJour> list8 = this.ferie;
				str += "ferie";
				foreach (AccesJour current8 in list8)
				{
					str = str + "," + QUAMERADateTime.toStringHeure(current8.debut) + "-" + QUAMERADateTime.toStringHeure(current8.fin);
				}
				str += "/";
			}
			return str;
		}
	}
}
