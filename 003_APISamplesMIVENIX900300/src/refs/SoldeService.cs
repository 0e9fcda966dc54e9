/*
 * One balance entry for a service and sub-service, with its own version number at the head of its
 * binary layout. Serialize and Deserialize must keep the same order, and IndivInfoSolde writes
 * these entries one after another after a count.
 */
namespace MIVENIX
{
	public class SoldeService : QUAMERA.SerializableQUAMERA
	{
		public Service service;
		public int		sous_service;
		public decimal	solde;
		public int		creditPassage;
		public bool		prepaiement;

		public void Deserialize(System.IO.Stream stream)
		{
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
			Deserialize(reader);
		}
		public void Serialize(System.IO.Stream stream)
		{
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			Serialize(writer);
			writer.Flush();
		}
	    public void Deserialize(System.IO.BinaryReader reader)
		{
			this._versionSerialisation = reader.ReadInt32();
			this.service = (MIVENIX.Service)reader.ReadInt32();
			this.sous_service = reader.ReadInt32();
			this.solde = (decimal)reader.ReadDouble();
			this.creditPassage = reader.ReadInt32();
			this.prepaiement = reader.ReadBoolean();

		}
        public void Serialize(System.IO.BinaryWriter writer)
		{
			writer.Write(SoldeService._versionClass);
			writer.Write((int)this.service);
			writer.Write(this.sous_service);
			// The decimal balance is written as a double and read back from one, so the value
			// keeps only double precision.
			writer.Write((double)this.solde);
			writer.Write(this.creditPassage);
			writer.Write(this.prepaiement);
		}


		public int getVersionSerialisation(){return this._versionSerialisation;}
		public void setVersionSerialisation(int value){this._versionSerialisation = value;}

		private int _versionSerialisation = _versionClass;
		public SoldeService()
		{

		}
		private static int _versionClass = 1;
	}
}
