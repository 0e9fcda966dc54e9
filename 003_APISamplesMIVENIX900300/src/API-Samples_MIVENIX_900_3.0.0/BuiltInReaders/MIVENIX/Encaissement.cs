/*
 * Records a payment for an individual: amount, payment mode, service and sub-service, written to
 * and read from a stream in a fixed binary order.
 */
using System;
using System.IO;
using QUAMERA;
namespace MIVENIX
{
	public class Encaissement : SerializableQUAMERA
	{
		public enum Mode
		{
			unknown,
			cheque,
			CB,
			espece
		}
		public int individu;
		public decimal montant;
		public Encaissement.Mode mode = Encaissement.Mode.unknown;
		public Service service;
		public int sous_service;
		public void Deserialize(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			this.individu = reader.ReadInt32();
			// The amount travels as a double, so decimals that a double cannot hold exactly come
			// back rounded.
			this.montant = (decimal)reader.ReadDouble();
			this.mode = (Encaissement.Mode)reader.ReadInt32();
			this.service = (Service)reader.ReadInt32();
			this.sous_service = reader.ReadInt32();
		}
		/// <summary>
		/// Write order must match the read order in Deserialize: individu, montant, mode, service,
		/// sous_service.
		/// </summary>
		public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(this.individu);
			writer.Write((double)this.montant);
			writer.Write((int)this.mode);
			writer.Write((int)this.service);
			writer.Write(this.sous_service);
			writer.Flush();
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
