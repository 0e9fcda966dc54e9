/*
 * Base class for objects that run SQL through a DataConnectionMIVENIX passed to their constructor.
 * Each public method forwards one call to it, so opening, closing, transactions and errors follow
 * that connection's rules.
 */
using QUAMERA;
using System.Data;

namespace MIVENIX
{
	
	public class DataConnectedMIVENIX: DMISQLInterface
	{

		/// <summary>
		/// Never reassigned here; if it is null, every forwarding method throws
		/// NullReferenceException.
		/// </summary>
		protected DataConnectionMIVENIX _dataConnection;

		protected DataConnectedMIVENIX(DataConnectionMIVENIX v_dataConnection)
		{
			_dataConnection = v_dataConnection;
		}
		
		protected DataConnectionMIVENIX getDataConnection()
		{
			return _dataConnection;
		}
		
		public int Exec(string sql)
		{
			return getDataConnection().Exec(sql);
		}



		public DataTable Select(string sql)
		{
			return getDataConnection().Select(sql);
		}



		public int SelectInt(string sql)
		{
			return getDataConnection().SelectInt(sql);
		}

		public long SelectInt64(string sql)
		{
			return getDataConnection().SelectInt64(sql);
		}

		public object SelectValue(string sql)
		{
			return getDataConnection().SelectValue(sql);
		}

		public string SelectString(string sql)
		{
			return getDataConnection().SelectString(sql);
		}

		public long getID(string tableName)
		{
			return getDataConnection().getID(tableName);
		}
	}	
}
