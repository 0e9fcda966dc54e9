/*
 * Checks whether a string is a dotted IPv4 address: exactly four dot-separated parts, each parsing
 * to an integer from 0 to 255.
 */
using System;

namespace QUAMERA
{
    public class DMIIPAddress
    {
        public static bool isIPV4(string ip)
        {
            int v = 0;
            // A null ip throws here, outside the try block, while "1.2.3" splits into three parts
            // and returns false.
            string[] splitipvalues = ip.Split('.');
            if (splitipvalues.Length != 4)
                return false;
            foreach (string value in splitipvalues)
            {
                try
                {
                    v = int.Parse(value);
                    if (v < 0 || v > 255)
                        return false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        
        
    }
}
