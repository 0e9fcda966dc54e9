using System;
using System.Diagnostics;
using System.IO;

namespace QUAMERA
{
    public static class ProcessTools
    {
        /// <summary>
        /// true si un autre processus porte le nom de celui-ci.
        /// Sous Mono les autres programmes .NET s'appellent "mono..." : on cherche alors le nom de l'exe dans leur ligne de commande.
        /// </summary>
        public static bool SameProcessRunning()
        {
            Process current = Process.GetCurrentProcess();
            string exeName = AppDomain.CurrentDomain.FriendlyName;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (p.Id == current.Id) continue;
                    if (p.ProcessName == current.ProcessName) return true;
                    if (p.ProcessName.StartsWith("mono") && File.Exists("/proc/" + p.Id + "/cmdline"))
                    {
                        foreach (string arg in File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0'))
                            if (arg != "" && Path.GetFileName(arg) == exeName) return true;
                    }
                }
                catch { }
            }
            return false;
        }
    }
}
