using System;
using System.IO;

namespace QUAMERA
{
    /// <summary>
    /// Journal du programme : chaque ligne retenue est écrite sur la sortie standard,
    /// dans le fichier journal (après Create) et transmise à l'évènement onNewLine.
    /// </summary>
    public static class QUAMERAConsole
    {
        /// <summary>
        /// Niveaux de message, du plus important au moins important.
        /// Un message est retenu si son niveau est inférieur ou égal au niveau de log.
        /// Dans chaque groupe, le nom donné comme seuil (infoUser, infoAdmin, debug1, debug2...) est le dernier.
        /// </summary>
        public enum LogLevel
        {
            Always = 0, alwaysDisplayed = 1,
            Error = 10, error = 11, ERROR = 12, Warning = 13, LOG_WARNING_AND_ERROR = 14,
            Info = 20, INFO = 21, information = 22, infoUser = 23,
            inform = 30, log = 31, infoAdmin = 32,
            Debug = 40, debug = 41, DEBUG = 42, debug1 = 43,
            Analyse = 50, debug2 = 51
        }

        private static readonly object _lock = new object();
        private static bool _active = false;
        private static string _fileName = null;
        private static bool _toStdOut = true;
        private static bool _addDateTime = true;
        private static int _maxSize_ko = 0;
        private static LogLevel _logLevel = LogLevel.infoUser;

        /// <summary>
        /// levé pour chaque ligne écrite (ex : affichage dans la fenêtre du serveur)
        /// </summary>
        public static event EventMessage onNewLine;

        /// <summary>
        /// true quand le journal a été créé (Create)
        /// </summary>
        public static bool Active
        {
            get { return _active; }
        }

        public static LogLevel logLevel
        {
            get { return _logLevel; }
        }

        internal static string fileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// crée le journal
        /// </summary>
        /// <param name="fileName">fichier journal</param>
        /// <param name="toStdOut">écrit aussi sur la sortie standard</param>
        /// <param name="append">false : le fichier est vidé</param>
        /// <param name="logLevel">niveau des messages retenus</param>
        /// <param name="maxSize_ko">taille maxi du fichier (Ko), au-delà il est renommé en .old ; 0 : sans limite</param>
        /// <param name="addDateTime">ajoute la date et l'heure devant chaque ligne</param>
        public static void Create(string fileName, bool toStdOut, bool append, LogLevel logLevel, int maxSize_ko, bool addDateTime)
        {
            lock (_lock)
            {
                _fileName = fileName;
                _toStdOut = toStdOut;
                _logLevel = logLevel;
                _maxSize_ko = maxSize_ko;
                _addDateTime = addDateTime;
                try
                {
                    if (!append || !File.Exists(fileName))
                        File.WriteAllText(fileName, "");
                }
                catch { }
                _active = true;
            }
        }

        public static void WriteLine(string msg)
        {
            WriteLine(msg, LogLevel.Always);
        }

        public static void WriteLine(string format, object arg0)
        {
            WriteLine(String.Format(format, arg0), LogLevel.Always);
        }

        public static void WriteLine(string format, object arg0, LogLevel level)
        {
            WriteLine(String.Format(format, arg0), level);
        }

        public static void WriteLine(string msg, LogLevel level)
        {
            if (level > _logLevel) return;

            string line = msg;
            if (_addDateTime) line = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + msg;

            lock (_lock)
            {
                if (_toStdOut) Console.WriteLine(line);
                if (_active && _fileName != null)
                    appendLine(_fileName, line, _maxSize_ko);
            }

            EventMessage handler = onNewLine;
            if (handler != null)
            {
                try
                {
                    handler(line);
                }
                catch { }
            }
        }

        /// <summary>
        /// ajoute une ligne au fichier ; au-delà de maxSize_ko, le fichier est renommé en .old
        /// </summary>
        internal static void appendLine(string fileName, string line, int maxSize_ko)
        {
            try
            {
                if (maxSize_ko > 0 && File.Exists(fileName) && new FileInfo(fileName).Length > (long)maxSize_ko * 1024)
                {
                    string old = fileName + ".old";
                    if (File.Exists(old)) File.Delete(old);
                    File.Move(fileName, old);
                }
                File.AppendAllText(fileName, line + Environment.NewLine);
            }
            catch { }
        }
    }
}
