/*
 * Holds one reader's passage count, -1 until a value is set.
 */
namespace MIVENIX
{
	public class PassageCompteurOnreader
	{
		public int readerID;
		public int count = -1;
		public PassageCompteurOnreader(int v_readerID)
		{
			this.readerID = v_readerID;
		}
		public override string ToString()
		{
			return "lecteur " + this.readerID.ToString() + " = " + count.ToString();
		}
	}
}
