/*
 * Registers the running entry executable to start at Windows logon by writing a value under the
 * current user's Run key.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace QUAMERA
{
    public static class QUAMERARegistryStartOnWindows
    {
        /// <summary>
        /// lance le programme au démarrage de la session Windows (HKCU\...\Run)
        /// </summary>
        public static void StartOnWindowsStart()
        {
            string exe = Assembly.GetEntryAssembly().Location;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                // The value is named after the exe file name, so repeated calls overwrite one
                // entry. The quotes keep a path with spaces intact.
                key.SetValue(Path.GetFileNameWithoutExtension(exe), "\"" + exe + "\"");
            }
        }
    }
}
