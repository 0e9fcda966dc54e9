using System;
using QUAMERA;

namespace MIVENIX
{
	public class CryptageTableBadge
	{
		/// <summary>
		/// Turns a badge of at most 12 hex characters into decimal digits followed by a 4-digit
		/// sum; decrypt reverses each step in the opposite order. Empty input gives empty output.
		/// </summary>
		public static string crypt(string badge)
		{
			if(badge == string.Empty)
				return(string.Empty);
			if(badge.Length>12)
				throw(new Exception("12 caractères maxi"));

			long dec1;
			string dec2; // passage en texte decimal --> code final du badge
			int sum;
			string BadgeNew="";

			// The leading "1" keeps leading zeros of the badge through the numeric conversion;
			// decrypt removes it again.
			badge = "1"+badge.ToUpper();

			// somme des caracteres constituant le badge
			sum=0;
			for(int a=0;a<badge.Length; a++)
				sum =   sum + badge[a];

			// conversion hexa en decimal
			dec1 = QUAMERAConvert.HexToDec64(badge);

			// The add and multiply steps must stay mirrored by the subtract and divide steps in
			// decrypt.
			if ((sum%2)==0)
				dec1 = dec1 + 2*sum;
			else //si nb impair
				dec1 = dec1 + sum;

			// multiplication selon les diviseurs de la somme
			if((sum%5)==0)
				dec1 = dec1 * sum;
			else if((sum%4)==0)
				dec1 = dec1 * 2*sum;
			else if((sum%3)==0)
				dec1 = dec1 * 3*sum;
			else if((sum%2)==0)
				dec1 = dec1 * 4*sum;

			// passage en texte decimal
			dec2 = dec1.ToString();

			//badge différent en fonction du nb pair/impair
			if (((sum)%2)== 0) //ex1,4,..
				BadgeNew = dec2;
			else
			{ //ex 2,3,5,6,..
				// Odd sums reverse the digit string; decrypt checks the same parity before
				// parsing.
				for(int a=dec2.Length-1; a>=0; a--)
					BadgeNew = BadgeNew + dec2[a];
			}

			// On ajoute la somme du nouveau badge a LA FIN de la table des badges pour s'y retrouver ensuite.
			BadgeNew = BadgeNew + QUAMERAString.padLeftOrTrunc(sum.ToString(), 4, '0');
			// The last 4 characters hold the sum, which decrypt reads back first.
			return(BadgeNew);
		}

		public static string decrypt(string value)
		{
			if(value == string.Empty)
				return(string.Empty);
			
			string BadgeOld;
			long dec1;
			int sum;
			string dec2;
			string BadgeLocal;

			// Récupérer la somme.
			sum = int.Parse(value.Substring(value.Length-4, 4));
			BadgeLocal = value.Substring(0,value.Length-4);
			dec1 = long.Parse(BadgeLocal);

			// Badge différent en fonction du nb pair/impair
			BadgeOld="";
			if (((sum)%2)==0)
				BadgeOld = BadgeLocal;
			else
			{
				for(int a=BadgeLocal.Length-1; a>=0; a--)
					BadgeOld = BadgeOld + BadgeLocal[a];
			}
			dec1 = long.Parse(BadgeOld);

			// division selon les diviseurs de la somme
			if((sum%5)==0)
				dec1 = dec1 / sum;
			else if((sum%4)==0)
				dec1 = dec1 / (2*sum);
			else if((sum%3)==0)
				dec1 = dec1 / (3*sum);
			else if((sum%2)==0)
				dec1 = dec1 / (4*sum);

			if ((sum%2)==0)
				dec1 =  dec1 - 2*sum;
			else //si nb impair
				dec1 = dec1 - sum;

			dec2 = QUAMERAConvert.Int64ToHex(dec1);

			//Enlever le premier caractere = 1
			dec2 = dec2.Substring(1,dec2.Length-1);

			return(dec2.ToUpper());
		}
	}
}
