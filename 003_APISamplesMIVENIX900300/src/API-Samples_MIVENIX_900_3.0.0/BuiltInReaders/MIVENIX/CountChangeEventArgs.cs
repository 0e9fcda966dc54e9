/*
 * Event arguments carrying a new count value and the ID of the counter it belongs to, both
 * read-only after construction.
 */
using System;
namespace MIVENIX
{
	public class CountChangeEventArgs:EventArgs
	{
		private int _count;
		private int _compteurID;
		public int count
		{
			get
			{
				return this._count;
			}
		}
		public int compteurID
		{
			get
			{
				return this._compteurID;
			}
		}
		public CountChangeEventArgs(int v_count, int v_CompteurID)
		{
			this._count = v_count;
			this._compteurID = v_CompteurID;
		}
	}
}
