/*
 * Loads one row of scholarship and aid settings from PARAM_BOURSES into boolean flags. A column
 * value of 1 gives true and any other non-null integer gives false. One instance is shared through
 * the static paramBourses field. PorteMonnaiesIndiv.CalculSolde creates that instance on first
 * use, and its calculations then read these flags.
 */
using System;
using System.Data;

namespace MIVENIX
{
	public class ParamBourses
	{
		/// <summary>
		/// Shared settings instance; it stays null until a caller assigns it.
		/// </summary>
		public static ParamBourses paramBourses;
		public bool FRAISPAYE;
		public bool REMISEPRINCIPEPAYE;
		public bool USE_QUOTIENT_BOURSE;
		public bool USE_AIDES_POURCENT;
		public bool QUOTIENT_BEFORE_VENTIL;
		public bool USE_REDUCTION = false;
		public bool USE_AIDE_TICKET_REPAS = false;
		/// <summary>
		/// Reads only Rows[0], so an empty PARAM_BOURSES table makes this throw. A null column
		/// leaves its field at its current value. USE_AIDE_TICKET_REPAS is read inside a try, so
		/// any error there, such as the column not existing, keeps that flag as it was.
		/// </summary>
		public void LoadFromBase(DataConnectionMIVENIX dataConnection)
		{
			DataTable dataTable = dataConnection.Select("select * from PARAM_BOURSES");
			DataRow dataRow = dataTable.Rows[0];
			if (dataRow["FRAISPAYE"] != DBNull.Value)
			{
				this.FRAISPAYE = ((int)dataRow["FRAISPAYE"] == 1);
			}
			if (dataRow["REMISEPRINCIPEPAYE"] != DBNull.Value)
			{
				this.REMISEPRINCIPEPAYE = ((int)dataRow["REMISEPRINCIPEPAYE"] == 1);
			}
			if (dataRow["USE_QUOTIENT_BOURSE"] != DBNull.Value)
			{
				this.USE_QUOTIENT_BOURSE = ((int)dataRow["USE_QUOTIENT_BOURSE"] == 1);
			}
			if (dataRow["QUOTIENT_BEFORE_VENTIL"] != DBNull.Value)
			{
				this.QUOTIENT_BEFORE_VENTIL = ((int)dataRow["QUOTIENT_BEFORE_VENTIL"] == 1);
			}
			if (dataRow["USE_AIDES_POURCENT"] != DBNull.Value)
			{
				this.USE_AIDES_POURCENT = ((int)dataRow["USE_AIDES_POURCENT"] == 1);
			}
			if (dataRow["USE_REDUCTION"] != DBNull.Value)
			{
				this.USE_REDUCTION = ((int)dataRow["USE_REDUCTION"] == 1);
			}
			try
			{
				if (dataRow["USE_AIDE_TICKET_REPAS"] != DBNull.Value)
				{
					this.USE_AIDE_TICKET_REPAS = ((int)dataRow["USE_AIDE_TICKET_REPAS"] == 1);
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// With DoLoadFrombase false, nothing is read and every flag keeps its initial value of
		/// false.
		/// </summary>
		public ParamBourses(DataConnectionMIVENIX dataConnection, bool DoLoadFrombase)
		{
			if (DoLoadFrombase)
			{
				this.LoadFromBase(dataConnection);
			}
		}
	}
}
