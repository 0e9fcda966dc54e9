/*
 * Writes log lines for the terminals by one of two paths. While QUAMERAConsole is active, each
 * line goes to it with its level. Otherwise the line is filtered on QUAMERAConsole.logLevel here
 * and stamped with the time. It is then written to standard output and to a .log file named after
 * the program, capped at 2000 Ko. fileName follows the same switch, so deleteContent clears
 * whichever file is current.
 */
using System;
using System.IO;

namespace QUAMERA
{
    /// <summary>
    /// Journal des bornes : passe par QUAMERAConsole quand il est actif,
    /// sinon écrit sur la sortie standard et dans un fichier .log à côté du programme.
    /// Les niveaux sont filtrés par QUAMERAConsole.logLevel.
    /// </summary>
    public static class QUAMERAConsoleCE
    {
        /// <summary>
        /// Each name takes a QUAMERAConsole level value, so casting between the two enums keeps the
        /// threshold. Info and info share one value, and debug and DEBUG1 share another.
        /// </summary>
        public enum LogLevel
        {
            Info = (int)QUAMERAConsole.LogLevel.Info,
            info = (int)QUAMERAConsole.LogLevel.Info,
            debug = (int)QUAMERAConsole.LogLevel.debug1,
            DEBUG1 = (int)QUAMERAConsole.LogLevel.debug1
        }

        private const int C_MaxSize_ko = 2000;
        private static readonly object _lock = new object();
        private static DateTime _lastTime = DateTime.Now;

        private static string fileName
        {
            get
            {
                // Otherwise the file goes in the program's base directory, named after the
                // AppDomain friendly name with its extension replaced by .log.
                if (QUAMERAConsole.Active) return QUAMERAConsole.fileName;
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");
            }
        }

        public static void addLine(string msg)
        {
            write(msg, QUAMERAConsole.LogLevel.Always);
        }

        public static void addLine(string msg, LogLevel level)
        {
            write(msg, (QUAMERAConsole.LogLevel)level);
        }

        private static void write(string msg, QUAMERAConsole.LogLevel level)
        {
            if (QUAMERAConsole.Active)
            {
                QUAMERAConsole.WriteLine(msg, level);
                return;
            }
            // Same rule as QUAMERAConsole: lower values are more important, and a message passes
            // when its level is at most the threshold.
            if (level > QUAMERAConsole.logLevel) return;

            string line = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + msg;
            lock (_lock)
            {
                Console.WriteLine(line);
                QUAMERAConsole.appendLine(fileName, line, C_MaxSize_ko);
            }
        }

        public static void addLineIfDebug1(string msg)
        {
            write(msg, QUAMERAConsole.LogLevel.debug1);
        }

        public static void addLineIfDebug2(string msg)
        {
            write(msg, QUAMERAConsole.LogLevel.debug2);
        }

        /// <summary>
        /// ajoute le temps écoulé (ms) depuis l'appel précédent
        /// </summary>
        public static void addLineWithTimeElapsed_ms_IfDebug2(string msg)
        {
            DateTime now = DateTime.Now;
            // _lastTime is shared by every caller and updated even when debug2 lines are filtered
            // out, so the next figure measures from this call.
            int elapsed = QUAMERADateTime.timeElapsed_ms(_lastTime, now);
            _lastTime = now;
            addLineIfDebug2(msg + " (" + elapsed.ToString() + " ms)");
        }

        /// <summary>
        /// vide le fichier journal
        /// </summary>
        public static void deleteContent()
        {
            lock (_lock)
            {
                try
                {
                    if (File.Exists(fileName)) File.WriteAllText(fileName, "");
                }
                catch { }
            }
        }
    }
}
