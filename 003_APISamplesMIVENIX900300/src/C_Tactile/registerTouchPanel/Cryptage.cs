/*
 * Reverses a digit encoding in two stages: a chained subtraction turns each input character into a
 * digit, then an un-interleave whose direction depends on the last digit rebuilds the message.
 */
using System;

namespace MIVENIX
{
    public class Cryptage
    {
        public static string Decrypte(string val)
        {
            string cle = "@";
            int valeur;

            // Works from the last character backwards and prepends each decoded digit to cle, so
            // every digit depends on all the digits after it plus the "@" seed. A last character
            // 'Z' (90) gives 90-36=54, minus '@'-10=54, which is 0, so '0' is prepended.
            for (int m = val.Length - 1; m >= 0; m--)
            {
                // convertir les lettres en nombres


                valeur = (val[m] - 36);



                for (int i = cle.Length - 1; i >= 0; i--)
                {
                    valeur = (valeur) - (cle[i] - 10);

                    // Only negative values are wrapped, by adding 10; values above 9 are kept as
                    // they are.
                    while (valeur < 0)
                    {
                        valeur = valeur + 10;
                    }
                }

                cle = ((char)(valeur + 48)).ToString() + cle;
            }

            string newCry = "";
            // Copies every character except the last, which removes the "@" seed from the end.
            for (int u = 0; u < cle.Length - 1; u++)
            {
                newCry += cle[u].ToString();
            }
            cle = newCry;

            // extraire les permutes
            int aca = cle[cle.Length - 1] - 48;


            string machaine = "";

            // reconstituer le message premut
            if (aca >= 0 && aca <= 4)
            {
                // For a final digit from 0 to 4, odd positions take characters from the first half
                // and even positions from the second: cle "1230" gives "1320".
                for (int r = 1; r <= cle.Length; r++)
                {
                    if (r % 2 == 0)// pair
                    {
                        machaine = machaine + cle[(cle.Length / 2) + r / 2 - 1];
                    }
                    else
                    {
                        machaine = machaine + cle[r / 2];
                    }
                }




            }

            // A final digit from 5 to 9 swaps the roles of the halves; any other final character
            // leaves machaine empty, so the result is just that character.
            if (aca >= 5 && aca <= 9)
            {
                for (int r = 1; r <= cle.Length; r++)
                {
                    if (r % 2 == 1) // impair
                    {
                        machaine = machaine + cle[(cle.Length / 2) + r / 2 - 1];
                    }
                    else
                    {
                        machaine = machaine + cle[r / 2 - 1];
                    }
                }


            }






            string ret = "";
            // Skips the last character of machaine and any spaces, then appends aca again, so
            // "1320" returns "1320".
            for (int r = 0; r < machaine.Length - 1; r++)
            {
                if (machaine[r] != ' ') // retirer des blancs dans le message
                {
                    ret = ret + machaine[r];
                }
            }

            // ajouter aca au mot 
            ret = ret + ((char)(aca + 48));

            return ret;
        }

        public static string Crypte(string val)
        {
            throw new Exception("Fonction Crypte non implémentée");

        }
    }
}
