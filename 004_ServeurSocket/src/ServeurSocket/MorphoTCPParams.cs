/*
 * Shared static settings: port and serverIP give the endpoint that MorphoTCPClient.sendControl
 * connects to, and an empty serverIP means the local IPv4 address.
 */
using MIVENIX;

namespace MorphoQUAMERA
{
    public class MorphoTCPParams
    {
        public static int port = 11005;
        public static string serverIP = "127.0.0.1";
        public static string[] message_test_lines;
        public static string message_test = "Passage OK";
        public static bool passageOK_test;
        public static bool msg_50 = false;
        
    }
}
