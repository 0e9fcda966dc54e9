/*
 * Keeps a process-wide lookup from a read badge string to a badge number, in normal, technician
 * and disposable tables filled from badges.txt in the application folder. Every public static
 * method creates the single instance on first use, which loads the file, and LoadFichierBadges
 * reloads it on later calls. addbadge and loadFromListIndividus add or overwrite entries only in
 * the normal table. The lookups return null or 0 when the badge is unknown or nothing was loaded.
 */
using System;
using System.IO;
using System.Collections;
using CodePPC.General;

namespace MIVENIX
{
	/// <summary>
	/// Summary description for BadgesTable.
	/// </summary>
	public class BadgesTable
	{
		private static BadgesTable _singleton = null;
		public static void LoadFichierBadges()
		{
			if (_singleton == null)
				_singleton = new BadgesTable();
			else
				_singleton.loadFichierBadges(); 
		}

		public static Badge  GetBadgeFromTableBadge(string badgeLu)
		{
			if(_singleton == null)
				_singleton = new BadgesTable();
			return _singleton.getBadgeFromTableBadge(badgeLu);
		}

		public static void addbadge(string badgeLu, int badge)
		{
			if(_singleton == null)
				_singleton = new BadgesTable();
			// When badges.txt was missing the tables are still null, so the instance is replaced
			// by one with three empty tables before adding.
			if(_singleton.badgesTable == null)
				_singleton = new BadgesTable(true);
			if(!_singleton.badgesTable.ContainsKey(badgeLu))
				_singleton.badgesTable.Add(badgeLu, badge); 
			else
				_singleton.badgesTable[badgeLu] = badge; 
		}


		public static int GetBadgeNumFromTableBadge(string badgeLu)
		{
			if(_singleton == null)
				_singleton = new BadgesTable();
			return _singleton.getBadgeNumFromTableBadge(badgeLu);
		}

		#region Fichier badges

		#region variables 

		private Hashtable badgesTable; // fonction normale 
		private Hashtable badgesTech;// fonction technicien
		private Hashtable badgesJetable; // fonction badges jetables

		#endregion
		#region constructeur
		private BadgesTable()
		{
			try
			{
				loadFichierBadges();
			}
			catch
			{}
		}

		private BadgesTable(bool noLoadFichierbadge)
		{
			if(noLoadFichierbadge)
			{
				badgesTable = new Hashtable();
				badgesJetable = new Hashtable();
				badgesTech = new Hashtable();
			}
			else
			{
				try
				{
					loadFichierBadges();
				}
				catch
				{}
			}
		}
		#endregion

		#region méthode loadFichierBadge
		private void loadFichierBadges()
		{
			string fileName = "";
			fileName = CodePPC.General.Tools.GetApplicationPath() + @"\badges.txt";
			// A missing file leaves the tables as they were: null on first load, the previous
			// contents on a reload.
			if (!File.Exists(fileName))
				return ;
			StreamReader input = new StreamReader( fileName ) ;
			try
			{
				string ligneLue = input.ReadLine() ;
				this.badgesTable = new Hashtable() ;
				this.badgesJetable = new Hashtable() ;
				this.badgesTech = new Hashtable() ;

				while( ligneLue != null )
				{
					if(ligneLue.Trim() != "")
					{
						try
						{
							// Field 2 picks the table: "A;5;2;3" goes to technicians as A→3 (field
							// 3), "A;5;1" goes to disposables as A→5, and "A;5" or any other
							// marker goes to the normal table as A→5. A duplicate key or a
							// non-numeric number throws and only that line is skipped, so the
							// first occurrence wins.
							string[] param = ligneLue.Split(';');
							if( param.Length > 3 && param[2] == "2")
							{
								badgesTech.Add(param[0], int.Parse(param[3]));
							}
							else
							{
								if( param.Length > 2 && param[2] == "1")
								{
									badgesJetable.Add(param[0], int.Parse(param[1]));
								}
								else
								{
									badgesTable.Add(param[0], int.Parse(param[1]));
								}
							}
						}
						catch{}
					}
						
					ligneLue = input.ReadLine();
				}
			}
			finally
			{
				input.Close() ;
			}
		}
		#endregion

		#region méthode getBadgeFromTableBadge
		private Badge getBadgeFromTableBadge(string badgeLu) 
		{
			if(badgesTable == null)
				return null; 

			Badge b = null; 
			// Tables are searched in the order normal, technician, disposable. Only technician
			// badges get a Fonction, cast from their stored number.
			object num = badgesTable[badgeLu];
			if(num != null)
			{
				b = new Badge();
				b.Type = BadgeType.BadgeClient;
			}
			else
			{
				num = badgesTech[badgeLu];
				if(num != null)
				{
					b = new Badge();
					b.Type = BadgeType.BadgeTechnique; 
					b.Fonction = (BadgeFonction)num;
				}
				else
				{
					num = badgesJetable[badgeLu];
					if(num != null)
					{
						b = new Badge();
						b.Type = BadgeType.BadgeJetable; 
					}
				}
			}
			if(b != null)
			{
				b.BadgeLu = badgeLu; 
				b.num = (int)num; 
			}
			return b; 
		}

		private int getBadgeNumFromTableBadge(string badgeLu) 
		{
			if(badgesTable == null)
				return 0; 

			object num = badgesTable[badgeLu];
			if(num == null)
				return 0; 
			else
				return (int)num; 
		}
		#endregion

		#endregion

		public static void loadFromListIndividus( MIVENIX.ListIndividuInfo list)
		{
			if(_singleton == null)
				_singleton = new BadgesTable();
			if(list != null)
			{
				foreach(MIVENIX.IndivInfoBase indiv in list.individus)
                {
                    // Every read badge of an individual maps to that individual's Badge number. A
                    // non-numeric Badge throws out of this method and stops the remaining
                    // additions.
                    foreach( string badge in indiv.badgeLuList)
             		    addbadge(badge, int.Parse(indiv.Badge)); 
				}
			}
		}

	}
}
