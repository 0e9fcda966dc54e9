/*
 * Holds database connection settings: the connection text, port, user and password, with defaults
 * applied by the constructor. Setting dbConnect also extracts a port number from the text. The
 * pass getter picks between a fixed string, the stored value and the default, depending on
 * newpass.
 */
using System;
using System.Windows.Forms;
using QUAMERA;
namespace MIVENIX
{
	public class DatabaseConnectionParams
	{
		private string _dbConnect = null;
        public int portNumber = DatabaseConnectionParams._DBPortDefaut;
		public string user = null;
		private string _pass = null;
        public bool newpass = false;
        public static bool PassChecked = false;

        public string dbConnect
		{
			get
			{
				return this._dbConnect;
			}
			set
			{
				this._dbConnect = value;
                // setDBPortFromDBConnect reads _dbConnect rather than its argument, so the field
                // must be assigned first, as it is here; a null value throws on IndexOf.
                this.setDBPortFromDBConnect(value);
			}
		}

		public string pass
		{
			get
			{
                // When newpass is set, the stored password is ignored; otherwise an empty stored
                // value falls back to the default, while a null one is returned as null.
                if (this.newpass == true)
				{
                    return "<DB_PASSWORD>";                    
                }
				else if (this._pass != string.Empty)
				{
					return this._pass;
				}
				else
				{
                    return DatabaseConnectionParams._passDefaut;
				}
			}
			set
			{
                _pass = value;
			}
		}
        /// <summary>
        /// Takes the characters after the first '/' up to the next ':' as the port:
        /// "host/3051:path" sets 3051. A '/' at index 0, no '/', or non-numeric text leaves
        /// portNumber unchanged.
        /// </summary>
        public void setDBPortFromDBConnect(string val)
        {
            if (this._dbConnect.IndexOf('/') > 0)
            {
                string num = "";
                for (int i = this._dbConnect.IndexOf("/") + 1; i < this._dbConnect.Length; i++)
                {
                    if (this._dbConnect[i] == ':')
                    {
                        break;
                    }
                    else
                    {
                        num += this._dbConnect[i].ToString();
                    }
                }
                if (num!="")
                {
                    try
                    {
                        this.portNumber = int.Parse(num);
                    }
                    catch { return; }
                }
            }
        }

        public DatabaseConnectionParams()
		{
            // The default connection text has no '/', so the port is set explicitly on the next
            // line.
            this.dbConnect = DefautBasePathName;
            this.portNumber = _DBPortDefaut;
            this.pass = DatabaseConnectionParams._passDefaut;
            this.user = _userDefaut;
		}

		/// <summary>
		/// Stores newpass as an integer under key "newpass" in section "General"; a failure is only
		/// logged to the console.
		/// </summary>
		internal void saveNewpass(bool newpass)
		{
            string key1 = "newpass";
            string val = QUAMERAConvert.boolToInt(newpass).ToString();

            try
            {
                MIVENIX.PelmenoIniFile.saveValue("General", key1, val);
            }
            catch
            {
                QUAMERA.QUAMERAConsole.WriteLine("Impossible de sauvegarder newpass ");
            }
		}
        public const string _userDefaut = "client";
        public const string _passDefaut = "client";
        public const string DefautBasePathName = "127.0.0.1:C:\\PelmenoCSv2\\database\\data.gdb";
        const int _DBPortDefaut = 3050;
	}
}
