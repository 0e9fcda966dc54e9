/*
 * Implements QUAMERA.SerializableQUAMERA for one prestation an individual can use, holding its ID,
 * package and post-payment flags, meal credit, entitlement end, weekly allowed and used passage
 * counts, per-day access flags and a suspension flag.
 */
using System;
using System.IO;
namespace MIVENIX
{
	public class IndividuAccesPrestation : QUAMERA.SerializableQUAMERA
	{
		private int _prestationID;
		private bool _isForfait;
		private bool _postpaiement;
		private int _creditRepas;
		private int _finDroit;
		private int _NPassagesAutorisedSemaines;
		private int _NPassagesDoneSemaines;
		private bool[] _jourAcces;
		private bool _suspended;

		public void Deserialize(Stream stream)
		{
			throw new Exception("The method or operation is not implemented.");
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
