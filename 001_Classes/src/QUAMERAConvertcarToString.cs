/*
 * Converts a line between text and byte notations. convert turns hex-pair text into characters, or
 * turns characters into spaced decimal or hex codes, by delegating to QUAMERAConvert. toByte
 * parses space-separated decimal or hex tokens, or plain ASCII text, into a byte array.
 */
using System;
using System.Text;


namespace QUAMERA
{
    public static class QUAMERAConvertcarToString
    {
        public enum Type
        {
            ascii, deci, hex
        }

        /// <summary>
        /// Converti une chaine en ascii | décimal | hexa de la forme 06 65 74
        /// </summary>
        /// <param name="type"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public static string convert(Type type, string line)
        {
            // ascii mode reads the input as hex with its spaces removed, so "41 42" gives "AB".
            // deci and hex go the other way, so "AB" gives "065 066" or "41 42". Any other value
            // returns the line unchanged.
            if (type == Type.ascii)
                return QUAMERAConvert.HexaStringToAsciiString(QUAMERAString.RemoveChars(line,new char[]{' '}));
            else if (type == Type.deci)
                return QUAMERAConvert.AsciiStringToDecimalString(line,true);
            else if (type == Type.hex)
                return QUAMERAConvert.AsciiStringToHexaString(line,true);
            return line;
        }

        /// <summary>
        /// Converti une chaine en tableau de bytes
        /// </summary>
        /// <param name="line"></param>
        /// <param name="linetype"></param>
        /// <returns></returns>
        public static byte[] toByte(string line, Type linetype)
        {
            byte[] buff = new byte[0];
            string[] cars = new String[0]; 
            
            if (linetype == Type.deci)
            {
                // The line is split on single spaces, so a double space produces an empty token
                // that makes byte.Parse throw. Values above 255 throw OverflowException.
                cars = line.Trim().Split(' '); 
                buff = new byte[cars.Length];
                for (int i = 0; i < cars.Length; i++)
                    buff[i] = byte.Parse(cars[i]);
           
                
            }
            else if (linetype == Type.hex)
            {
                cars = line.Trim().Split(' '); 
                buff = new byte[cars.Length];
                for (int i = 0; i < cars.Length; i++)
                {
                    // The cast keeps only the low 8 bits, so "1FF" becomes 0xFF. An empty token
                    // becomes 0 through HexToDec.
                    byte b = (byte)(QUAMERAConvert.HexToDec(cars[i]));
                    buff[i] = b;
                }
            }
            else if (linetype == Type.ascii)
            {
                string s = line;
                buff = (new ASCIIEncoding()).GetBytes(s);
            }
            
            return buff;

        }


    }
    
}
