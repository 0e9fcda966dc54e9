using System;
using System.IO;

namespace QUAMERA
{
    /// <summary>
    /// Détecte une autre instance du programme : verrou exclusif sur un fichier du dossier temporaire
    /// nommé d'après name (un Mutex nommé n'est pas partagé entre processus sous Mono).
    /// Le verrou est libéré par Dispose ou à la fin du processus.
    /// </summary>
    public class InstanceUnique : IDisposable
    {
        private FileStream _lockFile;
        private bool _isRunning;

        public InstanceUnique(string name)
        {
            string fileName = Path.Combine(Path.GetTempPath(), name + ".lock");
            try
            {
                _lockFile = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                _lockFile.Lock(0, 1);
            }
            catch (IOException)
            {
                // verrou tenu par un autre processus
                _isRunning = true;
                if (_lockFile != null) _lockFile.Dispose();
                _lockFile = null;
            }
        }

        /// <summary>
        /// true si une autre instance tient déjà le verrou
        /// </summary>
        public bool IsRunning()
        {
            return _isRunning;
        }

        public void Dispose()
        {
            if (_lockFile != null) _lockFile.Dispose();
        }
    }
}
