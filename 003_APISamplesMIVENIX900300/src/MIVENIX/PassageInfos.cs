using System;
using System.IO;

namespace MIVENIX
{
	/// <summary>
	/// Description résumée de PassageInfos.
	/// </summary>
	public class PassageInfos : QUAMERA.SerializableQUAMERA
	{
		/// <summary>
		/// Version 2 appends isSecours at the end of the record. A version 1 record stops after
		/// userID.
		/// </summary>
		private static int _versionClass = 2;
		private int _versionSerialisation = _versionClass;

		/// <summary>le numéro de l'individu
		/// </summary>
		public int userID;
		/// <summary>la prestation (repas, nuit dortoir,...)
		/// </summary>
		public int prestation;
		/// <summary>type de passage
		/// </summary>
		public Service service;
		/// <summary>le compteur de passage en cours
		/// </summary>
		public int count;
		/// <summary>le badge éventuel
		/// </summary>
		public string badge = "";
		/// <summary>identifiant saisit sur le clavier
		/// </summary>
		public string ident = "";
		/// <summary>le jour et l'heure du passage
		/// </summary>
		public DateTime jourHeure = System.DateTime.Now;
		/// <summary>le passage est manuel (clavier) </summary>
		public bool isManuel;
		/// <summary>le lecteur de badge utilisé</summary>
		public int readerID;
		/// <summary>passage forcé malgrè le refus </summary>
		public bool isForced;
		/// <summary>le passage est un secours </summary>
		public bool isSecours;

		/// <summary>
		/// initialise les valeurs à partir du flux
		/// </summary>
		/// <param name="stream"></param>
		public void Deserialize(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			// The field order must match Serialize exactly. isSecours is read only when the
			// version read is above 1.
			_versionSerialisation = reader.ReadInt32();
			badge = reader.ReadString();
			count = reader.ReadInt32();
			isForced = reader.ReadBoolean();
			isManuel = reader.ReadBoolean();
			// Only ticks travel, so the rebuilt date has DateTimeKind.Unspecified.
			jourHeure = new DateTime (reader.ReadInt64 ());
			prestation = reader.ReadInt32();
			readerID = reader.ReadInt32();
			service = (Service) reader.ReadInt32();
			userID = reader.ReadInt32();
			if (_versionSerialisation > 1) isSecours = reader.ReadBoolean ();
		}

		/// <summary>
		/// sérialise les valeurs dans le flux
		/// </summary>
		/// <param name="stream"></param>
		public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter (stream);
			// The version written is the instance value, so calling setVersionSerialisation(1)
			// produces a record without isSecours for version 1 readers.
			writer.Write (getVersionSerialisation ());
			writer.Write (badge);
			writer.Write (count);
			writer.Write (isForced);
			writer.Write (isManuel);
			writer.Write (jourHeure.Ticks);
			writer.Write (prestation);
			writer.Write (readerID);
			writer.Write ((int) this.service);
			writer.Write (userID);
			if (_versionSerialisation > 1) writer.Write (isSecours);

			writer.Flush ();
		}

		#region SerializableQUAMERA
		/// <summary>
		/// retourne la version de sérialisation
		/// </summary>
		/// <returns></returns>
		public int getVersionSerialisation ()
		{
			return _versionSerialisation;
		}
		/// <summary>
		/// initialise la version de sérialisation
		/// </summary>
		/// <param name="value"></param>
		public void setVersionSerialisation (int value)
		{
			_versionSerialisation = value;
		}
		#endregion SerializableQUAMERA
	}
}
