using System;

namespace CodePPC.General
{
    public static class Tools
    {
        /// <summary>
        /// Répertoire du programme en cours d'exécution
        /// </summary>
        public static string GetApplicationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }
    }
}
