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
		public bool OKferie(DateTime jourHeure)
		{
			return this.ferie != null && this.inHeures(this.ferie, jourHeure);
		}
		private bool inHeures(List<AccesJour> AJs, DateTime Jourheure)
		{
			if (AJs == null)
			{
				return false;
			}
			foreach (AccesJour current in AJs)
			{
				if (current.debut.TimeOfDay <= Jourheure.TimeOfDay && current.fin.TimeOfDay >= Jourheure.TimeOfDay)
				{
					return true;
				}
			}
			return false;
		}
		public bool OK(DateTime jourHeure)
		{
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
		public void parse(string s)
		{
			string[] array = s.Split(new char[]
			{
				'/'
			});
			string[] array2 = array;
			for (int j = 0; j < array2.Length; j++)
			{
				string text = array2[j];
				string[] array3 = text.Split(new char[]
				{
					','
				});
				if (array3.Length != 0 && array3.Length > 1)
				{
					List<AccesJour> list = new List<AccesJour>();
					string text2 = array3[0];
					if (text2 != null)
					{
						if (!(text2 == "lun"))
						{
							if (!(text2 == "mar"))
							{
								if (!(text2 == "mer"))
								{
									if (!(text2 == "jeu"))
									{
										if (!(text2 == "ven"))
										{
											if (!(text2 == "sam"))
											{
												if (!(text2 == "dim"))
												{
													if (text2 == "ferie")
													{
														list = (this.ferie = list);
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
					for (int k = 1; k < array3.Length; k++)
					{
						string mot = array3[k];
						string[] array4 = mot.Split(new char[]
						{
							'-'
						});
						AccesJour item = new AccesJour();
						item.debut = QUAMERADateTime.fromHeureStr(array4[0]);
						item.fin = QUAMERADateTime.fromHeureStr(array4[1]);
						list.Add(item);
					}
				}
			}
		}
		public override string ToString()
		{
			string text = "";
			if (this.lundi != null)
			{
				List<AccesJour> list = this.lundi;
				text += "lun";
				foreach (AccesJour current in list)
				{
					text = text + "," + QUAMERADateTime.toStringHeure(current.debut) + "-" + QUAMERADateTime.toStringHeure(current.fin);
				}
				text += "/";
			}
			if (this.mardi != null)
			{
				List<AccesJour> list2 = this.mardi;
				text += "mar";
				foreach (AccesJour current2 in list2)
				{
					text = text + "," + QUAMERADateTime.toStringHeure(current2.debut) + "-" + QUAMERADateTime.toStringHeure(current2.fin);
				}
				text += "/";
			}
			if (this.mercredi != null)
			{
				List<AccesJour> list3 = this.mercredi;
				text += "mer";
				foreach (AccesJour current3 in list3)
				{
					text = text + "," + QUAMERADateTime.toStringHeure(current3.debut) + "-" + QUAMERADateTime.toStringHeure(current3.fin);
				}
				text += "/";
			}
			if (this.jeudi != null)
			{
				List<AccesJour> list4 = this.jeudi;
				text += "jeu";
				foreach (AccesJour current4 in list4)
				{
					text = text + "," + QUAMERADateTime.toStringHeure(current4.debut) + "-" + QUAMERADateTime.toStringHeure(current4.fin);
				}
				text += "/";
			}
			if (this.vendredi != null)
			{
				List<AccesJour> list5 = this.vendredi;
				text += "ven";
				foreach (AccesJour current5 in list5)
				{
					text = text + "," + QUAMERADateTime.toStringHeure(current5.debut) + "-" + QUAMERADateTime.toStringHeure(current5.fin);
				}
				text += "/";
			}
			if (this.samedi != null)
			{
				List<AccesJour> list6 = this.samedi;
				text += "sam";
				foreach (AccesJour current6 in list6)
				{
					text = text + "," + QUAMERADateTime.toStringHeure(current6.debut) + "-" + QUAMERADateTime.toStringHeure(current6.fin);
				}
				text += "/";
			}
			if (this.dimanche != null)
			{
				List<AccesJour> list7 = this.dimanche;
				text += "dim";
				foreach (AccesJour current7 in list7)
				{
					text = text + "," + QUAMERADateTime.toStringHeure(current7.debut) + "-" + QUAMERADateTime.toStringHeure(current7.fin);
				}
				text += "/";
			}
			if (this.ferie != null)
			{
				List<AccesJour> list8 = this.ferie;
				text += "ferie";
				foreach (AccesJour current8 in list8)
				{
					text = text + "," + QUAMERADateTime.toStringHeure(current8.debut) + "-" + QUAMERADateTime.toStringHeure(current8.fin);
				}
				text += "/";
			}
			return text;
		}
	}
}
