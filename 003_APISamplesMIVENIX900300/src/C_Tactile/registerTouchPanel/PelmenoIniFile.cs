/*
 * Finds PelmenoCSv2.ini and updates values in it. The search looks first in the application
 * folder, then at the InstallPath value under HKCU\Software\PelmenoCSv2, then at a fixed path on
 * C:. A missing registry key, which makes OpenSubKey return null, or any registry error also ends
 * on the fixed path.
 */
using QUAMERA;
using System.IO;
using Microsoft.Win32;


namespace MIVENIX
{
    class PelmenoIniFile
    {
        public static string getFileName()
        {
            string inifilename = "";
            inifilename = QUAMERAFileNameFunctions.AddToApplicationPath("PelmenoCSv2.ini");
            if (!File.Exists(inifilename))
            {
                try
                {
                    inifilename = (string)Registry.CurrentUser.OpenSubKey("Software\\PelmenoCSv2", true).GetValue("InstallPath");
                    inifilename += "\\PelmenoCSv2.ini";
                    if (!File.Exists(inifilename))
                    {
                        inifilename = "C:\\PelmenoCSv2\\PelmenoCSv2.ini";
                    }

                }
                catch
                {
                    inifilename = "C:\\PelmenoCSv2\\PelmenoCSv2.ini";
                }
            }

            return inifilename;
        }

        public static void saveValue(string section, string key, string value)
        {
            IniFile inifile = new IniFile(getFileName());

            // Writes and saves only when the section already exists; otherwise the call does
            // nothing.
            if (inifile.SectionExists(section))
            {
                inifile.SetValue(section, key, value);
                inifile.Save();

            }
        }

    }
}
