/*
 * Stateless helpers that convert between strings, bytes, hexadecimal text, decimal-digit text,
 * images and numbers. Hex parsing goes through Int32.Parse or Int64.Parse with the HexNumber
 * style, and an empty string maps to 0. The display helpers build fixed-width columns with a
 * StringBuilder. The number parsers first turn both '.' and ',' into the current culture's decimal
 * separator and then call Convert.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;

namespace QUAMERA
{
    static public class QUAMERAConvert
    {
        public static byte[] stringToBytes(string value)
        {
            return System.Text.Encoding.UTF8.GetBytes(value);
        }
        public static string bytesToString(byte[] value)
        {
            // Invalid UTF-8 sequences are decoded as U+FFFD rather than throwing.
            return System.Text.Encoding.UTF8.GetString(value, 0, value.Length);
        }
        public static int boolToInt(bool val)
        {
            if (val) return 1;
            else return 0;
        }
        
        /// <summary>
        /// convert hexa to decimal
        /// </summary>
        /// <param name="hexValue"></param>
        /// <returns></returns>
        public static int HexToDec(string hexValue)
        {
            // Only the exact empty string maps to 0; whitespace goes on to Parse and throws.
            // HexNumber rejects a "0x" prefix, and eight-digit values above 7FFFFFFF come back
            // negative: "FFFFFFFF" gives -1.
            if (hexValue == String.Empty) return 0;
            else return Int32.Parse(hexValue, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Convert HEXA into INTEGER
        /// </summary>
        /// <param name="hexValue"></param>
        /// <returns></returns>
        public static int HexToInt(string hexValue)
        {
            if (hexValue == String.Empty) return 0;
            else return HexToDec(hexValue);
        }
        /// <summary>
        /// convert hexa to decimal
        /// </summary>
        /// <param name="hexValue"></param>
        /// <returns></returns>
        public static Int64 HexToDec64(string hexValue)
        {
            if (hexValue == String.Empty) return 0;
            else return Int64.Parse(hexValue, System.Globalization.NumberStyles.HexNumber);
        }
        /// <summary>
        /// Convert HEXA into INTEGER
        /// </summary>
        /// <param name="hexValue"></param>
        /// <returns></returns>
        public static Int64 HexToInt64(string hexValue)
        {
            if (hexValue == String.Empty) return 0;
            else return HexToDec64(hexValue);
        }

        /// <summary>
        /// convert decimal to hexa
        /// </summary>
        /// <param name="decvalue"></param>
        /// <returns>A string</returns>
        public static string DecToHex(int decValue)
        {
            // "x2" means at least two lowercase digits: 10 gives "0a", 255 gives "ff" and 300
            // gives "12c". A negative value prints its two's-complement form, so -1 gives
            // "ffffffff".
            return String.Format("{0:x2}", decValue);
        }
        /// <summary>
        /// convert int to hexa
        /// </summary>
        /// <param name="decvalue"></param>
        /// <returns></returns>
        public static string IntToHex(int decValue)
        {
            return DecToHex(decValue);
        }
        /// <summary>
        /// Convert a value into HEXA
        /// </summary>
        /// <param name="decValue"></param>
        /// <returns></returns>
        public static string Int64ToHex(Int64 decValue)
        {
            // The same padding applies to 64-bit values, so -1 gives sixteen 'f' characters.
            return String.Format("{0:x2}", decValue);
        }


        /// <summary>
        /// Convert a HEXA value into an ASCII string
        /// </summary>
        /// <param name="_szStr"></param>
        /// <returns></returns>
        public static string HexaStringToAsciiString(string _szStr)
        {
            int nBytes = 0;
            string ret = String.Empty;
            // Each pair of characters becomes one byte, so an odd trailing character is ignored:
            // "41424" yields the bytes 0x41 and 0x42, which decode as "AB".
            byte[] Buffer = new byte[_szStr.Length / 2];
            for (int i = 0; i < (_szStr.Length / 2); i++)
            {
                Buffer[nBytes] = (byte)(Int32.Parse(_szStr.Substring((i * 2), 2), System.Globalization.NumberStyles.HexNumber));
                nBytes++;
            }
            // ASCII decoding turns any byte above 0x7F into '?'.
            char[] TemptChars = new char[Encoding.ASCII.GetCharCount(Buffer, 0, Buffer.Length)];
            Encoding.ASCII.GetChars(Buffer, 0, Buffer.Length, TemptChars, 0);
            ret = new string(TemptChars);
            return ret;
        }
        /// <summary>
        /// Convert BYTE values into an HEXA string
        /// </summary>
        /// <param name="_szStr"></param>
        /// <returns></returns>
        public static string AsciiStringToHexaString(string _szStr)
        { return AsciiStringToHexaString(_szStr, false); }
        public static string AsciiStringToHexaString(string _szStr, bool addSpaceBetweenCar)
        {
            string ret = String.Empty;
            // Characters outside ASCII are encoded as '?' (0x3F) before formatting.
            byte[] Buffer = Encoding.ASCII.GetBytes(_szStr);
            foreach (byte b in Buffer)
            {
                // The separator is added only once ret is non-empty, so the output never starts
                // with a space.
                if (addSpaceBetweenCar)
                    if (ret != "") ret = ret + " ";
                // Bytes below 16 get a leading zero, so every byte takes exactly two uppercase
                // digits: "A\n" gives "410A", or "41 0A" with spacing.
                if (b < 16)
                    ret = ret + "0" + b.ToString("X");
                else
                    ret += b.ToString("X");
            }
            return ret;
        }
		
		public static string AsciiStringToDecimalString(string _szStr,bool addSpaceBetweenCar)
        {
            string ret = String.Empty;
            byte[] Buffer = System.Text.ASCIIEncoding.ASCII.GetBytes(_szStr);
			string s;
            foreach (byte b in Buffer)
            {
                if (addSpaceBetweenCar)
                    if (ret != "") ret = ret + " ";
				
				s = b.ToString();
				// Each byte becomes three decimal digits: "A" gives "065", and "A\n" with spacing
				// gives "065 010".
				s = s.PadLeft(3,'0');
				
				ret = ret + s;
				
                
                
            }
            return ret;
        }
		

        /// <summary>
        /// Convert BYTE values into an HEXA string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string DisplayByteArrayToHexString_Display(byte[] data)
        {
            // Each byte takes two hex digits plus a space, so the result ends with a space: {0x0A,
            // 0xFF} gives "0A FF ".
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return sb.ToString().ToUpper();
        }
        public static string ByteArrayToString_Display(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 4);
            foreach (byte b in data)
                sb.Append(b.ToString().PadLeft(3, '0').PadRight(4, ' '));
            return sb.ToString();
        }
        public static string ByteArrayToAsciiString_Display(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length);
            foreach (byte b in data)
                sb.Append((char)b);
            return sb.ToString();
        }

        public static System.Drawing.Image StreamToImage(byte[] buff)
        {
            // A null buffer returns null. Empty or unreadable image data makes the Bitmap
            // constructor throw. The stream must stay open while the image is in use, because GDI+
            // may read from it later.
            if (buff == null) return null;
           MemoryStream Stream = new MemoryStream(buff);
            Image img=new Bitmap(Stream);
            return img;
        }

        public static string currencyToString(decimal value)
        {
            // A new NumberFormatInfo ignores the current culture. decimal.ToString(provider) uses
            // the general format, which reads only NumberDecimalSeparator, so the digit counts and
            // currency settings have no effect and the decimal keeps its own scale: 1.5m gives
            // "1.5" and 1.50m gives "1.50".
            System.Globalization.NumberFormatInfo info = new System.Globalization.NumberFormatInfo();
            info.NumberDecimalDigits = 2;
            info.NumberDecimalSeparator = ".";
            info.CurrencyDecimalDigits = 2;
            info.CurrencyDecimalSeparator = ",";

            return value.ToString(info);
        }
        public static string currencyToString(decimal value, bool separateur_point_true_virgule_false)
        {
            System.Globalization.NumberFormatInfo info = new System.Globalization.NumberFormatInfo();
            info.NumberDecimalDigits = 2;
            info.CurrencyDecimalDigits = 2;
            // Only the separator changes: 2.50m gives "2.50" when the flag is true and "2,50" when
            // it is false.
            if (separateur_point_true_virgule_false)
            {
                info.CurrencyDecimalSeparator = ".";
                info.NumberDecimalSeparator = ".";
            }
            else
            {
                info.CurrencyDecimalSeparator = ",";
                info.NumberDecimalSeparator = ",";
            }
            return value.ToString(info);
        }

        public static decimal stringToDecimal(string value)
        {
            // Both '.' and ',' become the culture's separator, so "1,5" and "1.5" both parse as
            // 1.5. A string with a group separator, such as "1,234.5", ends up with two separators
            // and throws FormatException. A null value throws at Replace.
            value = value.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            value = value.Replace(",", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            return Convert.ToDecimal(value);
        }

        public static double stringToDouble(string value)
        {
            value = value.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            value = value.Replace(",", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            return Convert.ToDouble(value);
        }
        public static float stringToFloat(string value)
        {
            // The value is parsed as a double and then narrowed, so digits beyond about seven
            // significant places are lost.
            return (float)stringToDouble(value);
        }

    }



}
