using System;
using System.Globalization;


namespace QUAMERA
{
    public static class QUAMERAString
    {
        /// <summary>
        /// Ajout guillemets en début et en fin si ils n'y sont pas.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string addGuillemets(string value)
        {
            string s = "";
            char c = Convert.ToChar(34);

            // Empty input gives just the two quotes, and null throws.
            if (value.Length == 0) return c.ToString() + c.ToString();

            // Each end gets a quote only if it lacks one, so a lone quote character comes back
            // unchanged.
            if ((value.Length > 0) && (value[0] != c)) s = s + c;
            s = s + value;
            if ((value.Length > 0) && (value[value.Length - 1] != c)) s = s + c;
            return s;
        }

        /// <summary>
        /// Ajout '   en début et en fin si ils n'y sont pas.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string addComma(string value)
        {
            // Same rule as addQuotes, using the same character.
            char c = Convert.ToChar(39);

            if (value.Length == 0) return c.ToString() + c.ToString();

            string s = "";
            if ((value.Length > 0) && (value[0] != c)) s = s + c;
            s = s + value;
            if ((value.Length > 0) && (value[value.Length - 1] != c)) s = s + c;
            return s;
        }
     
        /// <summary>
        /// Ajout Quotes en début et en fin si ils n'y sont pas.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string addQuotes(string value)
        {
            char c = Convert.ToChar(39);

            if (value.Length == 0) return c.ToString() + c.ToString();

            string s = "";
            if ((value.Length > 0) && (value[0] != c)) s = s + c;
            s = s + value;
            if ((value.Length > 0) && (value[value.Length - 1] != c)) s = s + c;
            return s;
        }


        /// <summary>
        /// Supprimer les accents
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string RemoveAccent(string val)
        {
            string ret = "";

            // Maps a fixed list of char codes to base letters, and copies any other code
            // unchanged.
            foreach (char t in val)
            {
                switch (t)
                {
                    case (char)204:
                    case (char)205:
                    case (char)206:
                    case (char)207:
                        ret = ret + 'I';
                        break;
                    case (char)192:
                    case (char)193:
                    case (char)194:
                    case (char)195:
                    case (char)196:
                        ret = ret + 'A';
                        break;
                    case (char)210:
                    case (char)211:
                    case (char)212:
                    case (char)213:
                    case (char)214:
                        ret = ret + 'O';
                        break;
                    case (char)217:
                    case (char)218:
                    case (char)219:
                    case (char)220:
                        ret = ret + 'U';
                        break;
                    case (char)128:
                    case (char)200:
                    case (char)201:
                    case (char)202:
                    case (char)203:
                        ret = ret + 'E';
                        break;
                    case (char)232:
                    case (char)233:
                    case (char)234:
                    case (char)235:
                        ret = ret + 'e';
                        break;
                    case (char)236:
                    case (char)237:
                    case (char)238:
                    case (char)239:
                        ret = ret + 'i';
                        break;
                    case (char)242:
                    case (char)243:
                    case (char)244:
                    case (char)245:
                    case (char)246:
                        ret = ret + 'o';
                        break;
                    case (char)249:
                    case (char)250:
                    case (char)251:
                    case (char)252:
                        ret = ret + 'u';
                        break;
                    case (char)159:
                        ret = ret + 'Y';
                        break;
                    case (char)224:
                    case (char)225:
                    case (char)226:
                    case (char)227:
                    case (char)228:
                    case (char)229:
                    case (char)230:
                        ret = ret + 'a';
                        break;
                    case (char)231:
                        ret = ret + 'c';
                        break;
                   
                    default:
                        ret = ret + t;
                        break;
                }

            }
            return ret;
        }



        /// <summary>
        /// Supprimer une liste de caractères
        /// </summary>
        /// <param name="val"></param>
        /// <param name="no_cars"></param>
        /// <returns></returns>
        public static string RemoveChars(string val, char[] no_cars)
        {
            string ret = "";
            // Every char is checked against every entry, so an empty no_cars returns a copy.
            foreach (char c in val.ToCharArray())
            {
                bool remove = false;
                foreach (char nc in no_cars)
                {
                    if (nc == c)
                        remove = true;
                }
                if (!remove)
                    ret = ret + c;
            }
            return ret;
        }
        /// <summary>
        /// Remplacement simple de caractères
        /// </summary>
        /// <param name="val"></param>
        /// <param name="old"></param>
        /// <param name="newChar"></param>
        /// <returns></returns>
        public static string replaceChar(string val, char old, char newChar)
        {
            // Replaces every occurrence, not just the first.
            return val.Replace(old.ToString(), newChar.ToString());
        }
        /// <summary>
        /// Suppression des guillemets
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string RemoveGuillemets(string val)
        {
            char gull = Convert.ToChar(34);
            return RemoveChars(val, new char[] { gull });
        }


        public static string DelNoNum(string val)
        {
            string ret = "";
            for (int i = 0; i < val.Length; i++)
                if (isNum(val[i])) ret = ret + val[i];
            return ret;
        }
        public static string DelNoAlphaNum(string val)
        {
            string ret = "";
            for (int i = 0; i < val.Length; i++)
                if (isAlphaNum(val[i])) ret = ret + val[i];
            return ret;
        }
        /// <summary>
        /// Ne garde que le alphanum plus des caractères (Except)
        /// </summary>
        /// <param name="val"></param>
        /// <param name="ExceptChars"></param>
        /// <returns></returns>
        public static string DelNoAlphaNum_Except(string val, string ExceptChars)
        {
            string ret = "";

            for (int i = 0; i < val.Length; i++)
                if (isAlphaNum(val[i]) || ExceptChars.IndexOf(val[i]) >= 0)
                    ret = ret + val[i];
            return ret;
        }

        /// <summary>
        /// Ne garde que le alphanum plus un caractère (Except)
        /// </summary>
        /// <param name="val"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static string DelNoAlphaNum_ExceptChar(string val, char c)
        {
            string ret = "";

            for (int i = 0; i < val.Length; i++)
                if (isAlphaNum(val[i]) || val[i] == c)
                    ret = ret + val[i];
            return ret;
        }


        public static string DelNoHexa(string val)
        {
            string ret = "";
            for (int i = 0; i < val.Length; i++)
                if (isHexaCar_0_to_F(val[i])) ret = ret + val[i];
            return ret;
        }

        public static string delNoPrintChar(String val)
        {
            string ret = "";
            for (int i = 0; i < val.Length; i++)
                if ((val[i] >= ' ') & (val[i] != 127)) ret = ret + (val[i]);
            return ret;
        }
        public static bool isAlphaNum(char c)
        {
            // ASCII letters only, so accented letters fail unless RemoveAccent runs first.
            return ((((c >= '0') & (c <= '9')) || ((c >= 'a') & (c <= 'z')) || ((c >= 'A') & (c <= 'Z'))));
        }
        public static bool isNum(char c)
        {
            return ((c >= '0') & (c <= '9'));
        }
        public static bool isHexaCar_0_to_F(char c)
        {
            return ((((c >= '0') & (c <= '9')) || ((c >= 'a') & (c <= 'f')) || ((c >= 'A') & (c <= 'F'))));
        }



        public static string ShowNoPrintChar(String val)
        {
            string ret = "";
            for (int i = 0; i < val.Length; i++)
                if ((val[i] < '!') || (val[i] == 127))
                    ret = ret + '#' + (int)(val[i]);
                else
                    ret = ret + (val[i]);
            return ret;
        }


        public static float StringToCurrency(string val)
        {
            float valFloat = 0;

            // Tries the current culture first, then swaps the separator and parses again, so "1,5"
            // and "1.5" are both read as 1.5 where the culture allows it. Null throws.
            if (val.IndexOf(',') > -1)
            {
                try
                {
                    valFloat = float.Parse(val, NumberStyles.Float);
                }
                catch
                {
                    val = val.Replace(',', '.');
                    valFloat = float.Parse(val);
                }
            }
            else
            {
                if (val.IndexOf('.') > -1)
                {
                    try
                    {
                        valFloat = float.Parse(val);
                    }
                    catch
                    {
                        val = val.Replace('.', ',');
                        valFloat = float.Parse(val);
                    }
                }
                else
                    valFloat = float.Parse(val);
            }
            return valFloat;
        }

        /// <summary>
        /// Bourage de la chaine à gauche.
        /// si le texte dépasse, on supprime les caractères depuis la droite.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="width"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static string padLeftOrTrunc(this string val, int width, char c)
        {
            // Truncation keeps the leftmost characters even though padding is on the left:
            // "abcdef" at width 4 gives "abcd". A negative width throws.
            if (val.Length > width)
                return val.Substring(0, width);
            return val.PadLeft(width, c);
        }
        /// <summary>
        /// Bourage de la chaine à gauche.
        /// si le texte dépasse, on supprime les caractères depuis la droite.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static string padLeftOrTrunc(string val, int width)
        {
            if (val.Length > width)
                return val.Substring(0, width);
            // Pads with spaces.
            return val.PadLeft(width);
        }
        /// <summary>
        /// Bourage de la chaine à droite
        /// si le texte dépasse, on supprime les caractères depuis la droite.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static string padRightOrTrunc(string val, int width)
        {
            if (val.Length > width)
                return val.Substring(0, width);
            return val.PadRight(width);
        }
        /// <summary>
        /// Bourage de la chaine à droite
        /// si le texte dépasse, on supprime les caractères depuis la droite.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="width"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static string padRightOrTrunc(string val, int width, char c)
        {
            if (val.Length > width)
                return val.Substring(0, width);
            return val.PadRight(width, c);
        }


        public static string replaceAccent(string val)
        {
            return RemoveAccent(val);
        }

        



        public static string concat(string[] values, char separator)
        {
            string ret = "";
            for (int i = 0; i < values.Length; i++)
            {
                // The first value gets no leading separator, and an empty array gives "".
                if (i == 0)
                    ret = ret + values[i];
                else
                    ret = ret + separator + values[i];

            }
            return ret;

        }


        /// <summary>
        /// fonction Substring qui n'affiche pas d'erreur si la taille dépasse
        /// </summary>
        /// <param name="value"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string SubString(string value, int startIndex, int length)
        {
            // Length is clamped to the characters left: ("abc", 1, 10) gives "bc". A negative
            // startIndex or one past the end still throws.
            return value.Substring(startIndex, length > value.Length - startIndex ? value.Length - startIndex : length);
        }


    }
}
