/*
 * Provides a CR LF line break and classifies the running OS, reporting desktop Windows and Unix
 * together as Win32 and Windows CE by its major version.
 */
using System;

namespace QUAMERA
{
    public class RalteVanFunctions
    {
        
        public static string newLine()
        {
            return "\r\n";
        }
        public static string AddNewLine(string line)
        {
            return "\r\n"+line;
        }
        
        public static WinCEVersion getWinCEVersion()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Win32S ||
                Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.Unix)  return WinCEVersion.Win32;
            
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                // Only major versions 6 and 5 are told apart; any other CE version, like any
                // unlisted platform, gives other.
                switch(Environment.OSVersion.Version.Major)
                {
                    case 6: return WinCEVersion.WinCE6;
                    case 5: return WinCEVersion.WinCE5;
                    default : return WinCEVersion .other ;
                }
            }
            return  WinCEVersion .other ;
        }
    }
}
