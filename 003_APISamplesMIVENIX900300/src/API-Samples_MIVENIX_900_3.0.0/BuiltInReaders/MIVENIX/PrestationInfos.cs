/*
 * Rebuilds a prestation's ID, service and weekly timetable from one length-prefixed string read
 * from the stream and parsed as key/value pairs.
 */
using System;
using System.IO;
using QUAMERA;
namespace MIVENIX
{
	public class PrestationInfos : SerializableQUAMERA
	{
		private int _id;
		private Service _service;
		private AccesHebdo _accesHebdo;

		/// <summary>
		/// Recréé les champs de PrestationInfos à partir du stream en entrée
		/// </summary>
		/// <param name="stream"></param>
		public void Deserialize(Stream stream)
		{
			QUAMERA.Complement complement = new QUAMERA.Complement(new BinaryReader(stream).ReadString());
			// Each key is optional; a missing key leaves that field unchanged, and accesHebdo uses
			// the AccesHebdo text format.
			if (complement.keyExists("id"))
			{
				this._id = int.Parse(complement.getValue("id"));
			}
			if (complement.keyExists("service"))
			{
				this._service = (Service)int.Parse(complement.getValue("service"));
			}
			if (complement.keyExists("accesHebdo"))
			{
				this._accesHebdo = new AccesHebdo(complement.getValue("accesHebdo"));
			}
		}

		public void Serialize(Stream stream)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public int getVersionSerialisation()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void setVersionSerialisation(int value)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
