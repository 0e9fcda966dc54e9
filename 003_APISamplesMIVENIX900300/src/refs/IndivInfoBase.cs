/*
 * Holds one individual's record (identity, badge, class data, message, photo date and extra badge
 * reads) and moves it between a ';'-separated text line, a versioned BinaryWriter layout, and byte
 * arrays through SerializableQUAMERAToByte. The extra badge reads live in a list that travels as a
 * '|'-joined "badges_lu" entry of the complement string, which both serialization and clone go
 * through. Serialize and Deserialize must keep the same field order, and IndivInfoSolde appends
 * its own fields after these.
 */
namespace MIVENIX
{
    using QUAMERA;
	using System;
	using System.Collections;
    using System.IO;
	
	public static class SerializableQUAMERAToByte
	{
		/// <summary>
		/// Serializes into a new MemoryStream and returns its underlying buffer through GetBuffer.
		/// </summary>
		public static byte[] toByte(SerializableQUAMERA val)
		{
			MemoryStream ms = new MemoryStream();
			val.Serialize(ms);
			return ms.GetBuffer();
		}
		/// <summary>
		/// The target must be of the type that wrote the bytes, because the layout holds only a
		/// version and field values.
		/// </summary>
		public static void fromByte(byte[] bytes ,SerializableQUAMERA val)
		{
			MemoryStream ms = new MemoryStream(bytes);
			val.Deserialize(ms);
		}
	}
	
	public class IndivInfoBase:SerializableQUAMERA
	{
		// serialisation
		private int _versionSerialisation = _versionClass;
		/// <summary>
		/// Starts at the class version and Deserialize replaces it with the stored one. Serialize
		/// always writes _versionClass, not this value.
		/// </summary>
		public void setVersionSerialisation(int value){_versionSerialisation = value;}
		public int getVersionSerialisation() {return _versionSerialisation;}
		public static int getVersionClass() {return _versionClass;}

		// champs de la BD
		protected int			 _ID;
		protected string		 _NomPrenom = "";
		protected string		 _Badge = "";
		protected bool			_IsEleve;
		protected bool			_isForfait;
		protected int			 _regime;
		protected int			 _division;
		protected string		 _divisionDes = "";

		/// <summary>
		/// Not part of either text or binary form; only clone copies it.
		/// </summary>
		protected byte[]		_photo;
		protected IndividuAccesInfos _accesInfos;

		// champs supplémentaires, infos complémentaires à ceux de la BD
		protected DateTime			_photoDate = MIVENIXCommon.getNullDate();// photoDate n'est pas renseigné si pas d'image
		public int					ID				{get{return this._ID;}set{this._ID = value;}}
		public string				NomPrenom		{get{return this._NomPrenom;}set{this._NomPrenom = value;}}
		public string				Badge			{get{return this._Badge;}set{this._Badge = value;}}
		public bool					IsEleve			{get{return this._IsEleve;}set{this._IsEleve = value;}}
		public bool					isForfait		{get{return this._isForfait;}set{this._isForfait = value;}}
		public int					regime			{get{return this._regime;}set{this._regime = value;}}
		public int					division		{get{return this._division;}set{this._division = value;}}
		public string				divisionDes		{get{return this._divisionDes;}set{this._divisionDes = value;}}

		/// <summary>
		/// Reading builds the complement text from the badge-read list. Assigning parses one and
		/// appends its badges, so assigning twice piles up entries.
		/// </summary>
		public string complement
		{
			get{return this.getComplement();}
			set{this.setComplement(value);}
		}

		private string _message = "";
		private ArrayList _badgeLuList = new ArrayList();

		public ArrayList badgeLuList
		{
			get{return this._badgeLuList;}
		}
		/// <summary>
		/// Skips a read already in the list by string equality; setComplement does no such check.
		/// </summary>
		public void addBadgeLu(string badgeLu)
		{
			bool exist = false;
			foreach(object o in this._badgeLuList)
			{
				if ((string)o == badgeLu)
					exist = true;
			}
			if (!exist)
				this._badgeLuList.Add(badgeLu);
		}


		/// <summary>
		/// Null or empty input is ignored. Only the "badges_lu" key is used: "A|B" appends "A" and
		/// "B" without checking for duplicates.
		/// </summary>
		public void setComplement(string value)
		{
			if (value == "" || value == null || value == string.Empty)
				return;

			QUAMERA.Complement c = new QUAMERA.Complement(value);
			
			string badges_lu = "";
			if (c.keyExists("badges_lu"))
				badges_lu = c.getValue("badges_lu");
			if (badges_lu != "")
			{
				string[] blu = badges_lu.Split('|');
				foreach(string badgeLu in blu)
				{
					this._badgeLuList.Add(badgeLu);
				}
			}		
		
		}
		/// <summary>
		/// Reads "A" and "B" give a complement with badges_lu "A|B"; an empty list gives "".
		/// </summary>
		private string getComplement()
		{
			QUAMERA.Complement c = null;
			if (this._badgeLuList.Count == 0)
				return "";

			string badgeluall = "";
			for (int i = 0; i < this._badgeLuList.Count; i++)
			{
				if (badgeluall == "")
				{
					badgeluall = this._badgeLuList[i].ToString();
				}
				else
				{
					badgeluall = badgeluall + "|" + this._badgeLuList[i].ToString(); 
				}
			}
			
			if (badgeluall != "")
			{
				c = new QUAMERA.Complement();
				c.setValue("badges_lu", badgeluall);
			}
			if (c != null)
				return c.ToString();

			return "";
		}

		// attention si demande phs non signé d'un lse
		// les appelants doivent le traiter par la variable IndivInfo.passageOk
		// b getIndivPhoto peut etre en mode mode refus ou accepté
		public string message {get{return this._message;} set{_message = value;}}

		public byte[] photo{get{return this._photo;} set{_photo = value;}}
		public DateTime photoDate {get{return _photoDate;}set{_photoDate = value;}}
		/// <summary>
		/// Depends only on photoDate not being the null date, not on photo bytes being loaded.
		/// </summary>
		public bool havePhoto() {return (MIVENIXCommon.isNullDate(_photoDate) == false);}


		protected bool _passageOK; // mode acceptation/refus dans certains cas : lse effectuant une demande de photo de détail crypté
		public bool passageOK { get { return _passageOK; } set { _passageOK = value; } }

		public IndivInfoBase()
		{

		}
		public IndivInfoBase(int v_id, string v_nomPrenom, string v_badge)
		{
			this._ID = v_id;
			this._NomPrenom = v_nomPrenom;
			this._Badge = v_badge;		
		}
        /// <summary>
        /// Needs at least eight fields in toText order:
        /// ID;Badge;NomPrenom;division;divisionDes;regime;IsEleve;isForfait, then an optional
        /// message. "5;123;Name;2;2A;1;1;0" gives ID 5, division 2, regime 1, IsEleve true and
        /// isForfait false. Empty division or regime stay 0. Fewer fields or non-numeric values
        /// throw.
        /// </summary>
        public IndivInfoBase(string fromText)
        {
            string[] val = fromText.Split(';');
			_ID = int.Parse(val[0]);
			_Badge = val[1];
			_NomPrenom = val[2];
			if (val[3] != "")
				_division = int.Parse(val[3]);
			_divisionDes = val[4];
			if (val[5] != "") 
				_regime = int.Parse(val[5]);

			_IsEleve = (val[6] == "1");
			_isForfait = (val[7] == "1");
			if (val.Length > 8)
				_message = val[8];

		}
		/// <summary>
		/// Booleans go out through boolToInt and are read back as true only when the field is "1".
		/// </summary>
		public string toText()
		{
			return _ID.ToString()+";"+_Badge.ToString()+";"+_NomPrenom.ToString()+";"+
				this._division.ToString()+";"+this._divisionDes.ToString()+";"+this._regime.ToString()+";"+
				QUAMERAConvert.boolToInt(this._IsEleve).ToString()+";"+QUAMERAConvert.boolToInt(this._isForfait).ToString()+";"+this._message;

		}



		/// <summary>
		/// For example, "Name - Badge 123".
		/// </summary>
		public override string ToString()
		{
            string[] s = new string[] { _NomPrenom, _Badge };
            return String.Join(" - Badge ", s);

		}

        public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			Serialize(writer);
			writer.Flush();
		}
        /// <summary>
        /// The field order is the contract with Deserialize: version, ID, NomPrenom, Badge,
        /// divisionDes, IsEleve, isForfait, complement, message cut to 200 characters, a flag that
        /// is always 1, then the photoDate ticks. division, regime, photo and passageOK are not
        /// written, so they do not survive a round trip.
        /// </summary>
        public void Serialize(BinaryWriter writer)
		{
			writer.Write(IndivInfoBase._versionClass);
			writer.Write(this._ID);
			writer.Write(this._NomPrenom);
			writer.Write(this._Badge);
			writer.Write(this._divisionDes);
			writer.Write(this._IsEleve);
			writer.Write(this._isForfait);
			writer.Write(this.complement);

			string value = this._message;
			if (this._message.Length > 200)
			{
				value = this._message.Substring(0,200);
			}
			else
			{
				value = this._message;
			}
			writer.Write(value);

			int isphotodate = 1;
			
			writer.Write(isphotodate);

			if(isphotodate == 1)
				writer.Write(this._photoDate.Ticks);
		}

		
        public void Deserialize(System.IO.Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			Deserialize(reader);
		}
        /// <summary>
        /// Reads in Serialize's order, and assigning complement appends to the current badge-read
        /// list. Invalid ticks make the DateTime constructor throw, which is swallowed, leaving
        /// photoDate unchanged.
        /// </summary>
        public void Deserialize(System.IO.BinaryReader reader)
		{
			this._versionSerialisation = reader.ReadInt32();
			this._ID = reader.ReadInt32();
			this._NomPrenom = reader.ReadString();
			this._Badge = reader.ReadString();
			this._divisionDes = reader.ReadString();
			this._IsEleve  = reader.ReadBoolean();
			this._isForfait= reader.ReadBoolean();
			this.complement = reader.ReadString();
			this._message = reader.ReadString();

			int isphotodate = reader.ReadInt32();
			if (isphotodate == 1)
			{
				try
				{
					this._photoDate = new DateTime(reader.ReadInt64());
				}
				catch{}
			}
		}

		/// <summary>
		/// Copies everything except _accesInfos. Badge reads arrive through complement and are
		/// appended to this object's list. Photo bytes are copied into a new array only when the
		/// source has some; otherwise the current photo stays.
		/// </summary>
		public void clone (IndivInfoBase source)
		{
			this._versionSerialisation = source._versionSerialisation;
			this._Badge = source._Badge;
			this._division = source._division;
			this._ID = source._ID;
			this._IsEleve = source._IsEleve;
			this._isForfait = source._isForfait;
			this._NomPrenom = source._NomPrenom;
			this._regime = source._regime;
			this._divisionDes = source._divisionDes;
			this._photoDate = source._photoDate;
			this.complement = source.complement;
			this._message = source._message;
			this._passageOK = source._passageOK;

			if (source._photo != null)
			{
				this._photo = new byte[source._photo.Length];
			for (int i =0; i<source._photo.Length;i++)
			{
				this._photo[i] = source._photo[i];
			}
			}

		}
	


		private static int _versionClass = 1;
	}
}
