/*
 * Maps reader IDs to passage counts. setValue creates an entry on first use, getCount sums all
 * entries, one reader or a given set, and readers without an entry count as 0.
 */
using System.Collections.Generic;
namespace MIVENIX
{
	public class PassageCompteurOnreaderList
	{
		private Dictionary<int, PassageCompteurOnreader> _passageOnreaderList = new Dictionary<int, PassageCompteurOnreader>();

		public int getCount()
		{
			int total = 0;
			foreach (KeyValuePair<int, PassageCompteurOnreader> passageOnreader in this._passageOnreaderList)
			{
				total += passageOnreader.Value.count;
			}
			return total;
		}

		public int getCount(int v_readerID)
		{
			if (this._passageOnreaderList.ContainsKey(v_readerID))
			{
				return this._passageOnreaderList[v_readerID].count;
			}
			return 0;
		}

		public int getCount(List<int> v_readersID)
		{
			int total = 0;
			foreach (int readerID in v_readersID)
			{
				total += this.getCount(readerID);
			}
			return total;
		}

		public void setValue(int v_readerID, int v_count)
		{
			if (!this._passageOnreaderList.ContainsKey(v_readerID))
			{
				this._passageOnreaderList.Add(v_readerID, new PassageCompteurOnreader(v_readerID));
			}
			this._passageOnreaderList[v_readerID].count = v_count;
		}

		public void clear()
		{
			this._passageOnreaderList.Clear();
		}

		/// <summary>
		/// Entries are joined without a separator; an empty list gives "0".
		/// </summary>
		public override string ToString()
		{
			string str = "";
			foreach (PassageCompteurOnreader passageOnreader in this._passageOnreaderList.Values)
			{
				str += passageOnreader.ToString();
			}
			if (str == "")
			{
				str = "0";
			}
			return str;
		}
	}
}
