/*
 * Wraps one Firebird database connection behind a set of SQL helpers. Connection settings come
 * from an INI file, an explicit parameter object or a database string, and SetConnection turns
 * them into the FbConnection's connection string. Each query or exec method opens the connection
 * if it is closed and runs the SQL in the current transaction when there is one. Afterwards it
 * closes the connection only when no transaction is open, so StartTransaction keeps the connection
 * open until Commit or Rollback. Firebird errors close the connection when no transaction is open,
 * may rebuild the connection object, and are then rethrown. A derived class lazily opens a second
 * connection to a photos.gdb file that sits beside the main database.
 */
using System;
using System.ComponentModel;
using System.Data;
using QUAMERA;
using FirebirdSql.Data.FirebirdClient;

namespace MIVENIX
{
	/// <summary>
	/// Summary description for DataConnectionMIVENIX.
	/// </summary>
	public class DataConnectionMIVENIX : System.ComponentModel.Component, DMISQLInterface
	{
		#region Properties

		/// <summary>
		/// Created by the first SetConnection call and replaced with a new object by
		/// ResetConnexion; its StateChange event feeds _lastConnectOK and the OnConnect and
		/// OnDisconnect events.
		/// </summary>
		public FbConnection Connection;

		/// <summary>
		/// IsCreated reports true only once this static field holds an instance.
		/// </summary>
		public static DataConnectionMIVENIX DataMIVENIX;

		/// <summary>
		/// When true, Firebird errors that look like a lost connection make the query and exec
		/// methods rebuild the connection through ResetConnexion before rethrowing.
		/// </summary>
		public bool ResetOnFbException { set { _ResetOnFbException = value; } }
		
		public int DBPort
		{
			get
			{
				return _baseParams.portNumber;
			}
		}

		private bool _ResetOnFbException;
		private string _lastSQL;

		/// <summary>
		/// Non-null between StartTransaction and Commit or Rollback; while it is set, commands
		/// enlist in it and each call leaves the connection open.
		/// </summary>
		protected FbTransaction Transaction;

		/// <summary>
		/// Set by Connection_StateChange each time the connection reaches Open; isConnectionOK uses
		/// it to judge whether the connection succeeded recently.
		/// </summary>
		private DateTime _lastConnectOK;
		/// <summary>
		/// Time of the last probe made by isConnectionOK, which limits probes to one per minute.
		/// </summary>
		private DateTime _lastCheckConnection;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		#endregion

		public string GetDBConnect()
		{
			return _baseParams.dbConnect;
		}


			
		public static bool IsCreated()
		{
			return DataMIVENIX != null;
		}

		
		public string lastSQL
		{
			get { return _lastSQL; }

		}
			
		/// <summary>
		/// Returns true without touching the database when either the last successful open or the
		/// last probe is under 60 seconds old. Otherwise it records the probe time, tries Connect
		/// while ignoring errors, and returns true only if an open happened within the last 20
		/// seconds. Example: last open 90 s ago and last probe 70 s ago, so a probe runs. A
		/// successful open resets _lastConnectOK to now and gives true; a failed one leaves it 90 s
		/// old and gives false.
		/// </summary>
		public bool isConnectionOK()
		{
			if (QUAMERADateTime.delayPassedMs(_lastConnectOK, 60000) && QUAMERADateTime.delayPassedMs(_lastCheckConnection, 60000))
			{
				try
				{
					_lastCheckConnection = DateTime.Now;

					this.Connect();
				}
				catch
				{
				}
			
				return !QUAMERADateTime.delayPassedMs(_lastConnectOK, 20000);
			}
			else
			{
				return true;
			}
		}


		public DataConnectionMIVENIX():base()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			// The parameterless constructor takes its settings from the INI file.
			_baseParams = getBaseParams();
			this.SetConnection();
		
		}
		
		
		public DataConnectionMIVENIX(DatabaseConnectionParams v_baseParams):base()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			_baseParams = v_baseParams;
			this.SetConnection();
		
		}

		
		public DataConnectionMIVENIX(string dbConnect):base()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			_baseParams = new DatabaseConnectionParams();
			_baseParams.dbConnect = dbConnect;
			this.SetConnection();
		}

		/// <summary>
		/// Best-effort close when the object is collected; any error is ignored.
		/// </summary>
		~DataConnectionMIVENIX()
		{
			try
			{
				this.Disconnect();
			}
			catch
			{
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public override string ToString()
		{
			return GetDBConnect();
		}

		protected DatabaseConnectionParams _baseParams;

		/// <summary>
		/// Reads the settings from the INI file whose path PelmenoIniFile supplies. If the file is
		/// missing, or it has neither a "General" nor a "general" section, a new
		/// DatabaseConnectionParams is returned unchanged with its own defaults.
		/// </summary>
		public static DatabaseConnectionParams getBaseParams()
		{
			DatabaseConnectionParams results = new DatabaseConnectionParams();

			string pathIni = PelmenoIniFile.getFileName();

			if (System.IO.File.Exists(pathIni))
			{
				IniFile iniFileMivenix;

				try
				{
					iniFileMivenix = new IniFile(pathIni);
				}
				catch
				{
					// If loading the INI file throws, waits one second and tries once more; a
					// second failure propagates to the caller.
					System.Threading.Thread.Sleep(1000);
					iniFileMivenix = new IniFile(pathIni);
				}

				string section = "General";

				if (!iniFileMivenix.SectionExists(section)) { section = "general"; }

				if (iniFileMivenix.SectionExists(section))
				{
					results.dbConnect = iniFileMivenix.GetValue(section, "DBConnect", "");

					try
					{
						// A DBPort value that does not parse keeps the default from
						// DatabaseConnectionParams; a missing key parses the "3050" fallback.
						results.portNumber = Int32.Parse(iniFileMivenix.GetValue(section, "DBPort", "3050"));
					}
					catch
					{
					}
				

					// Without DBConnect, joins BaseServer and BaseName as "server:path", e.g.
					// "srv" and "C:\db\x.gdb" give "srv:C:\db\x.gdb"; with no server, BaseName is
					// used alone.
					if (results.dbConnect == "")
					{
						string baseServer = iniFileMivenix.GetValue(section, "BaseServer", "");
						string baseName = iniFileMivenix.GetValue(section, "BaseName", "");
				
						if (baseServer != "")
						{
							results.dbConnect = baseServer + ":" + baseName;
						}
						else
						{
							results.dbConnect = baseName;
						}
					}
					
					// newpass is true only when the key reads exactly "1".
					results.newpass = (iniFileMivenix.GetValue(section, "newpass", 0) == "1");
					results.pass = iniFileMivenix.GetValue(section, "Password", "client");
				
					// "User_name" takes priority over "UserName"; when both are absent the user is
					// "client".
					if (iniFileMivenix.GetValue(section, "User_name") != string.Empty)
					{
						results.user = iniFileMivenix.GetValue(section, "User_name");
					}
					else
					{
						results.user = iniFileMivenix.GetValue(section, "UserName", "client");
					}
				}

			}

			return results;
		}
	
		/// <summary>
		/// Closes only when a connection exists and is not already closed, and ignores errors, so
		/// cleanup paths can call it at any time.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				if (Connection != null && Connection.State != ConnectionState.Closed)
				{
					this.Connection.Close();
				}
			}
			catch
			{
			}
		}

		private void CloseConnection()
		{
			Disconnect();
		}

		/// <summary>
		/// Rebuilds the connection string from _baseParams with SQL dialect 3 and creates the
		/// FbConnection on first use. It must run again after any change to _baseParams, which is
		/// why checkConnectNewPass and ResetConnexion call it.
		/// </summary>
		public void SetConnection()
		{
			FbConnectionStringBuilder connSB = new FbConnectionStringBuilder();
			
			if (_baseParams.dbConnect == "")
			{
				// An empty dbConnect is replaced by a fixed local default database and written
				// back into _baseParams, so GetDBConnect and ToString report that default too.
				_baseParams.dbConnect = "127.0.0.1:C:\\PelmenoCSv2\\database\\data.gdb";

			}
		
			connSB.Database = _baseParams.dbConnect;

			connSB.UserID = _baseParams.user;
			connSB.Password = _baseParams.pass;
			connSB.Port = _baseParams.portNumber;

			connSB.Dialect = 3;

			string connectionString = connSB.ToString();

			if (Connection == null)
			{
				CreateConnexionObject();
			}

			Connection.ConnectionString = connectionString;

		}

		/// <summary>
		/// The state-change handler is attached only here, so each connection object built through
		/// this method updates _lastConnectOK and raises the connect events.
		/// </summary>
		private void CreateConnexionObject()
		{
			this.Connection = new FbConnection();
			this.Connection.StateChange += Connection_StateChange;
		}

		/// <summary>
		/// Acts only when the open error mentions "password" and the static PassChecked flag, which
		/// all instances share, is still false. It sets that flag, flips newpass, rebuilds the
		/// connection string and opens once more. Success stores the flipped flag through
		/// saveNewpass; failure flips it back and restores the connection string. While PassChecked
		/// stays true, no further retry happens.
		/// </summary>
		private bool checkConnectNewPass(Exception ex)
		{
			if (ex.Message.ToLower().Contains("password"))
			{
				if (!DatabaseConnectionParams.PassChecked)
				{
					DatabaseConnectionParams.PassChecked = true;

					_baseParams.newpass = !_baseParams.newpass;
					SetConnection();

					try
					{
						Connection.Open();

						_baseParams.saveNewpass(_baseParams.newpass);
						
						return true;
					}
					catch
					{
						_baseParams.newpass = !_baseParams.newpass;
						SetConnection();
						
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Opens only when the connection is not already open. A successful open sets PassChecked,
		/// so later password errors are not retried with a flipped flag. If the password retry
		/// fails or does not apply, the caught exception is thrown again.
		/// </summary>
		public void Connect()
		{
			if (Connection.State != ConnectionState.Open)
			{
				try
				{
					Connection.Open();

					DatabaseConnectionParams.PassChecked = true;
				}
				catch (Exception ex)
				{
					if (!checkConnectNewPass(ex)) throw ex;
				}
		
			}
		}


		/// <summary>
		/// Drops the connection and the transaction reference without committing or rolling back,
		/// then SetConnection builds a new FbConnection from the same parameters.
		/// </summary>
		public void ResetConnexion()
		{
			try
			{
				this.Disconnect();
			}
			catch
			{
			}
			
			this.Connection = null;
			this.Transaction = null;

			SetConnection();
		}


		#region Events
		public event EventHandler OnConnect;
		public event EventHandler OnDisconnect;
		#endregion

		/// <summary>
		/// Returns whether a reset happened; the callers shown ignore this and rethrow the original
		/// exception either way.
		/// </summary>
		bool ResetConnectionOnFbExceptionIfNeeded(FbException e)
		{
			if (e == null)
			{
				return false;
			}

			if (_ResetOnFbException && 
					IsNoConnectionException(e)
				)
			{
				displayError("-ResetConnexion : " + e.Message + " - stack : " + e.StackTrace);

				ResetConnexion();

				return true;
			}

			return false;
		}
		
		
		/// <summary>
		/// Treats two specific Firebird error codes, or exception text containing "error reading
		/// data" or "complete network request", as a lost connection.
		/// </summary>
		bool IsNoConnectionException(FbException e)
		{
			return e.ErrorCode == 335544726 
					|| e.ErrorCode == 335544721 
					|| e.ToString().ToLower().Contains("error reading data") 
					|| e.ToString().ToLower().Contains("complete network request");
		}
		
		#region Row Query Methods

		/// <summary>
		/// Fills a DataTable from the SQL; outside a transaction the connection is opened for this
		/// call and closed afterwards, on success and on a Firebird error alike.
		/// </summary>
		public DataTable Select(string sql)
		{
			// Stored before execution so lastSQL still shows the failing statement after an
			// exception.
			_lastSQL = sql;
			DataTable results = null;

			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}

			try
			{
				FbDataAdapter dataAdapter = new FbDataAdapter();

				if (Transaction != null)
				{
					dataAdapter.SelectCommand = new FbCommand(sql, Connection, Transaction);
				}
				else
				{
					dataAdapter.SelectCommand = new FbCommand(sql, Connection);
				}

				results = new DataTable();
				dataAdapter.Fill(results);
			}
			catch (FbException fbException)
			{
				if (Transaction == null)
				{
					CloseConnection();
				}

				ResetConnectionOnFbExceptionIfNeeded(fbException);

				throw ;
			}

			if (Transaction == null )
			{
				CloseConnection();
			}

			return results;
		}


		/// <summary>
		/// Returns the first column of the first row; no row and DBNull both become null, which the
		/// typed helpers below map to their zero values.
		/// </summary>
		public object SelectValue(string sql)
		{
			_lastSQL = sql;
			object result = null;

			if ( Connection.State == ConnectionState.Closed )
			{
				Connection.Open();
			}
			try
			{
				FbCommand command;

				if ( this.Transaction != null )
				{
					command = new FbCommand( sql, this.Connection, Transaction );
				}
				else
				{
					command = new FbCommand(sql, this.Connection );
				}

				FbDataReader FdataReader = command.ExecuteReader();

				if (FdataReader.Read()) 
				{
					result = FdataReader.GetValue(0);
				}
				else
				{
					result = null;
				}

				if ( result == System.DBNull.Value )
				{
					result = null;
				}

				FdataReader.Close();
			}
			catch (FbException fbException)
			{
				if (Transaction == null)
				{
					CloseConnection();
				}

				ResetConnectionOnFbExceptionIfNeeded(fbException);

				throw ;
			}

			if (Transaction == null )
			{
				CloseConnection();
			}

			return result;
		}


		/// <summary>
		/// A null result gives 0; a value Convert.ToInt32 cannot handle makes it throw.
		/// </summary>
		public int SelectInt(string sql)
		{
			object value = SelectValue(sql);
			if ( value == null )
			{
				return 0;
			}
			return Convert.ToInt32( value );
		}

		public DateTime	SelectDateTime(string sql)
		{
			object value = SelectValue(sql);
			if ( value != null )
			{
				return Convert.ToDateTime( value );
			}
			// A null result gives a DateTime of zero ticks, 1 January 0001.
			return new DateTime(0);
		}

		public long SelectInt64(string sql)
		{
			object value = SelectValue(sql);
			if ( value == null )
			{
				return 0;
			}
			return Convert.ToInt64( value );
		}

		public string SelectString(string sql)
		{
			object value = SelectValue(sql);
			if ( value == null )
			{
				return "";
			}
			return value.ToString();
		}
	
		public float SelectFloat(string sql)
		{
			object value = SelectValue(sql);
			if ( value == null )
			{
				return 0;
			}
			return Convert.ToSingle( value );
		}

	
		public float SelectFloat_TestErrorConvert(string sql)
		{
			object value = SelectValue(sql);
			if ( value == null )
			{
				return 0;
			}
			// A direct unboxing cast, unlike Convert.ToSingle: it succeeds only when the value is
			// a boxed float and throws InvalidCastException for a boxed double or decimal.
			return (float)value;
		}
	
		public decimal SelectDecimal(string sql)
		{
			object value = SelectValue(sql);
			if ( value == null )
			{
				return System.Decimal.Zero;
			}
			return Convert.ToDecimal( value );
		}

		#endregion

		public bool fieldExistsInTable(string tablename, string fieldname)
		{
			return DataMIVENIXLoader.fieldExistsInTable(this, tablename, fieldname);
		}

		public bool tableExists(string tablename)
		{
			return DataMIVENIXLoader.tableExists(this, tablename);
		}

		#region NonQuery Methods

		/// <summary>
		/// Asks the generator named tableName for its next value, advancing it by 1. If that query
		/// throws, it falls back to the table's max(ID)+1, e.g. a max ID of 41 gives 42; an empty
		/// table gives a null max, which SelectInt64 turns into 0.
		/// </summary>
		public long getID(string tableName)
		{
			try
			{
				return SelectInt64("select gen_ID(" + tableName + ",1) from rdb$database");
			}
			catch
			{
				return SelectInt64("select max(ID)+1 from " + tableName);
			}
		}

		/// <summary>
		/// Runs a non-query and returns the affected row count, with the same open, close and error
		/// rules as Select.
		/// </summary>
		public int Exec(string sql)
		{
			_lastSQL = sql;
			int result = 0;
			
			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}

			try
			{

				FbCommand command = null;

				if (Transaction != null )
				{
					command = new FbCommand(sql, Connection, Transaction );
				}
				else
				{
					command = new FbCommand(sql, Connection );
				}

				result = command.ExecuteNonQuery(); 
			}
			catch (FbException fbException)
			{
				if (Transaction == null)
				{
					CloseConnection();
				}

				ResetConnectionOnFbExceptionIfNeeded(fbException);

				throw ;
			}

			if (Transaction == null )
			{
				CloseConnection();
			}

			return result;
		}


		/// <summary>
		/// Binds the command to this connection and to the current transaction only where it has
		/// none of its own; a null command returns 0.
		/// </summary>
		public int Exec(FbCommand cmd)
		{

			_lastSQL = (cmd == null) ? "" : cmd.ToString();

			int result = 0;
			
			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}
			try
			{

				if ( cmd == null )
				{
					return 0;
				}
				if ( cmd.Connection == null)
				{
					cmd.Connection = Connection;
				}

				if (Transaction != null && cmd.Transaction == null)
				{
					cmd.Transaction = Transaction;
				}

				result = cmd.ExecuteNonQuery(); 
			}
			catch (FbException fbException)
			{
				if (Transaction == null)
				{
					CloseConnection();
				}

				ResetConnectionOnFbExceptionIfNeeded(fbException);

				throw ;
			}

			if (Transaction == null )
			{
				CloseConnection();
			}

			return result;
		
		}


		#endregion 

		#region Events

		public delegate void MsgEventHandler(Object sender, MsgEventArgs me);

		public event MsgEventHandler OnMsg;

		/// <summary>
		/// Adds the "Erreur : " prefix and raises OnMsg; with no subscribers the message is
		/// dropped.
		/// </summary>
		public void displayError(string msg)
		{
			if (OnMsg != null)
			{
				this.OnMsg(this, new MsgEventArgs("Erreur : " + msg));
			}
		}

		public void displayMsg(string msg)
		{
			if (OnMsg != null)
			{
				this.OnMsg(this, new MsgEventArgs(msg));
			}
		}

		#endregion

		#region transaction
		/// <summary>
		/// Commits any transaction already tracked, ignoring errors, so only one transaction is
		/// held at a time; the connection then stays open until Commit or Rollback.
		/// </summary>
		public void StartTransaction()
		{
			if (Transaction != null)
			{
				try
				{
					this.Transaction.Commit();
				}
				catch
				{
				}
			}

			if (Connection.State == ConnectionState.Closed)
			{
				this.Connection.Open();
			}

			this.Transaction = this.Connection.BeginTransaction();

		}

		/// <summary>
		/// Closes the connection even when no transaction was open. If the commit throws, the
		/// transaction field and the open connection are left as they were.
		/// </summary>
		public void Commit()
		{
			if (Transaction != null)
			{
				this.Transaction.Commit();
				this.Transaction.Dispose();
				this.Transaction = null;
			}
			CloseConnection();
		}

		/// <summary>
		/// Swallows commit errors and writes them to QUAMERAConsole only when it is active.
		/// </summary>
		public void Commit_NoException()
		{
			try
			{
				Commit();
			}
			catch (Exception e)
			{
				if (QUAMERAConsole.Active) QUAMERAConsole.WriteLine("Erreur Commit : " + e.Message);
			}
		}

		public void Rollback()
		{
			if (Transaction != null)
			{
				this.Transaction.Rollback();
				this.Transaction.Dispose();
				this.Transaction = null;
			}
			CloseConnection();
		}

		public void Rollback_NoException()
		{
			try
			{
				Rollback();
			}
			catch (Exception e)
			{
				if (QUAMERAConsole.Active) QUAMERAConsole.WriteLine("Erreur rollback : " + e.Message);
			}
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}

		#endregion

		/// <summary>
		/// Closed raises OnDisconnect; Open records the time used by isConnectionOK and raises
		/// OnConnect; other states are ignored. Both events pass null arguments.
		/// </summary>
		private void Connection_StateChange(object sender, System.Data.StateChangeEventArgs e)
		{
			if (e.CurrentState == ConnectionState.Closed)
			{
				if (this.OnDisconnect != null)
				{
					this.OnDisconnect(this, null);
				}
			}
			else if (e.CurrentState == ConnectionState.Open)
			{
				_lastConnectOK = DateTime.Now;

				if (this.OnConnect != null)
				{
					this.OnConnect(this, null);
				}

			}
		}

	}

	/// <summary>
	/// Adds a lazily opened second connection to photos.gdb; the main connection comes from the
	/// INI-based parameterless base constructor.
	/// </summary>
	public class DataConnectionMIVENIXAndPhoto : DataConnectionMIVENIX
	{
		private DataConnectionMIVENIX _dataConnectionPhoto;
		/// <summary>
		/// Set on the first attempt, so the photo connection is tried only once; after a failed
		/// attempt getDataConnectionPhoto keeps returning null.
		/// </summary>
		protected bool _tryConnectdataConnectionPhotoDone;
		
		public DataConnectionMIVENIX getDataConnectionPhoto()
		{
			if (!_tryConnectdataConnectionPhotoDone)
			{
				tryConnectDataConnectionPhoto();
			}

			return _dataConnectionPhoto;
		}
		
		/// <summary>
		/// Copies only the database path, so user, password, port and newpass keep
		/// DatabaseConnectionParams defaults, unlike createDataConnectionPhoto.
		/// </summary>
		public static DataConnectionMIVENIX GetDataConnectionPhoto(DatabaseConnectionParams _mainBaseParams)
		{
			DatabaseConnectionParams baseParams;
			
			baseParams = new DatabaseConnectionParams();
			baseParams.dbConnect = QUAMERAFileNameFunctions.ReplaceFileName(_mainBaseParams.dbConnect, "photos.gdb");
			return new DataConnectionMIVENIX(baseParams);
		}
		
		private DataConnectionMIVENIX createDataConnectionPhoto()
		{
			if (_dataConnectionPhoto == null)
			{
				DatabaseConnectionParams baseParams;
			
				baseParams = new DatabaseConnectionParams();
				baseParams.portNumber = DBPort;

				baseParams.pass = _baseParams.pass;
				baseParams.user = _baseParams.user;
				baseParams.newpass = _baseParams.newpass;
				// Same credentials, port and newpass flag as the main database, with the file name
				// in dbConnect replaced by photos.gdb.
				baseParams.dbConnect = QUAMERAFileNameFunctions.ReplaceFileName(_baseParams.dbConnect, "photos.gdb");
				
				_dataConnectionPhoto = new DataConnectionMIVENIX(baseParams);
			}

			return _dataConnectionPhoto;
		}

		public DataConnectionMIVENIXAndPhoto()
		{
		}
		
		/// <summary>
		/// A failed Connect discards the photo connection, so callers get null rather than a
		/// connection that did not open.
		/// </summary>
		private void tryConnectDataConnectionPhoto()
		{
			_tryConnectdataConnectionPhotoDone = true;
			
			if (_dataConnectionPhoto == null)
			{
				_dataConnectionPhoto = createDataConnectionPhoto();
			}

			try
			{
				_dataConnectionPhoto.Connect();
			}
			catch
			{
				_dataConnectionPhoto = null;
			}
			
		}

	}
}
