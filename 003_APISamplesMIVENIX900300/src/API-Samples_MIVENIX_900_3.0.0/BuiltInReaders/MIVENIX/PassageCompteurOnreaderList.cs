using System.Collections.Generic;
namespace MIVENIX
{
	public class PassageCompteurOnreaderList
	{
		private Dictionary<int, PassageCompteurOnreader> _passageOnreaderList = new Dictionary<int, PassageCompteurOnreader>();

		public int getCount()
		{
			int num = 0;
			foreach (KeyValuePair<int, PassageCompteurOnreader> keyValuePair in this._passageOnreaderList)
			{
				num += keyValuePair.Value.count;
			}
			return num;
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
			int num = 0;
			foreach (int current in v_readersID)
			{
				num += this.getCount(current);
			}
			return num;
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

		public override string ToString()
		{
			string text = "";
			foreach (PassageCompteurOnreader current in this._passageOnreaderList.Values)
			{
				text += current.ToString();
			}
			if (text == "")
			{
				text = "0";
			}
			return text;
		}
	}
}
