/*
 * Implements QUAMERA.SerializableQUAMERA for an individual's access data, kept as a private
 * individual ID and an untyped ArrayList of prestation entries.
 */
using System;
using System.Collections;
namespace MIVENIX
{
	public class IndividuAccesInfos : QUAMERA.SerializableQUAMERA
	{
		private int _individuID;
		private ArrayList _accesPrestations;

		public void Deserialize(System.IO.Stream stream)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void Serialize(System.IO.Stream stream)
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
