/*
 * Joins two byte arrays into a new one with bytes1 first; for lengths 3 and 2 the result has 5
 * bytes, with bytes2 starting at index 3.
 */
using System;

namespace QUAMERA
{
    public static class QUAMERAByte
    {
        /// <summary>
        /// concatène deux tableaux d'octets
        /// </summary>
        public static byte[] addBytes(byte[] bytes1, byte[] bytes2)
        {
            byte[] result = new byte[bytes1.Length + bytes2.Length];
            Buffer.BlockCopy(bytes1, 0, result, 0, bytes1.Length);
            Buffer.BlockCopy(bytes2, 0, result, bytes1.Length, bytes2.Length);
            return result;
        }
    }
}
