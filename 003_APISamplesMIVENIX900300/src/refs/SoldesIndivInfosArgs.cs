namespace MIVENIX
{
	using System;

	/// <summary>
	/// SoldesInfosIndiv : argument d'un évenement lu sur MIVENIXPortailBase
	/// </summary>
	public class SoldesIndivInfosArgs : System.EventArgs
	{
		private IndivInfoSolde		_soldesIndiv;
		public	IndivInfoSolde		soldesIndiv {get{return this._soldesIndiv;}}

		/// <summary>
		/// Stores the reference given, so handlers see later changes to that object.
		/// </summary>
		public SoldesIndivInfosArgs(IndivInfoSolde v_soldesIndiv)
		{
			_soldesIndiv = v_soldesIndiv;
		}
	}
}
