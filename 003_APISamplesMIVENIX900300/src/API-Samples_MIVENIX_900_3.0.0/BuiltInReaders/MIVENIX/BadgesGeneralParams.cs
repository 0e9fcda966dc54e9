using System;
using System.IO;
namespace MIVENIX
{
	public class BadgesGeneralParams : QUAMERA.SerializableQUAMERA
	{
		public int[] sites;
		private int _versionSerialisation = 1;
		private static int _versionClass = 1;

		/// <summary>
		/// Version de cette instance
		/// </summary>
		/// <returns></returns>
		public int getVersionSerialisation()
		{
			return this._versionSerialisation;
		}

		/// <summary>
		/// Permet de changer la version de cette instance
		/// </summary>
		/// <param name="value"></param>
		public void setVersionSerialisation(int value)
		{
			this._versionSerialisation = value;
		}

		/// <summary>
		/// Recréé les champs de BadgesGeneralParams à partir du stream en entrée
		/// </summary>
		/// <param name="stream"></param>
		public void Deserialize(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			// The layout is an Int32 version, an Int32 count, then that many Int32 site ids. With
			// a version of 0 or less, nothing more is read and sites keeps its previous value.
			this._versionSerialisation = reader.ReadInt32();
			if (this._versionSerialisation > 0)
			{
				int nbSites = reader.ReadInt32();
				this.sites = new int[nbSites];
				for (int i = 0; i < nbSites; i++)
				{
					this.sites[i] = reader.ReadInt32();
				}
			}
		}

		/// <summary>
		/// Convertit BadgesGeneralParams en une série d'octets contenant toutes les informations
		/// de cette dernière et les écrit dans le stream.
		/// </summary>
		/// <param name="stream"></param>
		public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			// Writes the class version rather than _versionSerialisation, so a re-serialized
			// instance always carries the current version.
			writer.Write(_versionClass);
			if (this.sites != null)
			{
				writer.Write(this.sites.Length);
				for (int i = 0; i < this.sites.Length; i++)
				{
					writer.Write(this.sites[i]);
				}
			}
			else
			{
				// Null sites are written as a count of 0. That reads back as an empty array, not
				// null.
				writer.Write(0);
			}
			writer.Flush();
		}
		public void saveToFile()
		{
		}
		public void loadfromFile()
		{
		}
	}
}
