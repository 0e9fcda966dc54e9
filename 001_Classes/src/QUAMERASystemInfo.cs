using System;
using System.Net;

namespace QUAMERA
{
    public static class QUAMERASystemInfo
    {

        /// <summary>
        /// teste si la machine en cours est le serveur.
        /// </summary>
        /// <param name="vMachineName"></param>
        /// <returns></returns>
        public static bool IsLocalMachine(ref string vMachineName)
        {
            // modified : windows CE compatibility
            throw new Exception("not implemented on Windows CE");
        }

        /// <summary>
        /// renvoi la version de l'executable en cours.
        /// </summary>
        /// <returns></returns>
        public static string getApplicationVersion()
        {
            // modified : windows CE compatibility
            throw new Exception("not implemented on Windows CE");
        }


        public static IPAddress getLocalIPAdress()
        {
            IPHostEntry IPHost = Dns.GetHostEntry(Dns.GetHostName());
            // Takes the first resolved address, which may be IPv6 or loopback depending on
            // resolver order; an empty list throws.
            return IPHost.AddressList[0];
        }





    }
}
