/*
 * File-system helpers for listing, copying, synchronising and deleting folder contents, and for
 * reading and writing whole text files and CSV tables. Folder listing is recursive:
 * getAllSubDirsInfo walks getAllDirsOfDir depth-first, getFilesOfDir gathers files from the root
 * plus those folders, and synchFiles and deleteFilesAndDirs are built on these lists. The writers
 * create the target folder before opening the file. synchFiles and deleteFilesAndDirs record
 * per-item failures in a caller-supplied list instead of throwing. Among the readers, loadFromFile
 * and loadStringFromFile return null on error, while loadFromCSV lets the exception reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Diagnostics;

namespace QUAMERA 
{
    public static class QUAMERAFileFunctions
    {

        
        public static void openDirectory(String dirPath)
        {
            // Explorer is started on the path and the call returns at once without waiting.
            Process.Start("explorer.exe", dirPath);
        }

        /// <summary>
        /// retourne un tableau de fichiers (chemin absolu) contenu dans le répertoire indiqué.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="pattern">Pattern des fichiers de la forme *.[ext]</param>
        /// <param name="SearchInSubDirs"></param>
        /// <returns></returns>
        public static string[] getFilesOfDir(string dir, string pattern, bool SearchInSubDirs)
        {
            ArrayList list_dirs = new ArrayList();
            // The root comes first, then each subfolder in depth-first order, so the returned
            // files are grouped folder by folder in that order.
            list_dirs.Add(new DirectoryInfo(dir));
            if(SearchInSubDirs)
                list_dirs.AddRange( getAllSubDirsInfo(dir));

            ArrayList alist = new ArrayList();
            foreach(DirectoryInfo dirInfo in list_dirs)
            {
                // GetFiles searches only this one folder, since recursion comes from list_dirs. A
                // missing folder throws DirectoryNotFoundException.
                FileInfo[] filesInfo = dirInfo.GetFiles(pattern);
                foreach (FileInfo fileinfo in filesInfo)
                    alist.Add(fileinfo);
            }
            string[] tab = new string[alist.Count];
            for (int i = 0; i < alist.Count; i++)
            {
                tab[i] = ((FileInfo)alist[i]).FullName;
            }
            return tab;
        }

        /// <summary>
        /// Recursivité pour lister les sous répertoires
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static List<DirectoryInfo> getAllSubDirsInfo(string dir)
        {
            List<DirectoryInfo> dirs = new List<DirectoryInfo>();
            // Pre-order traversal: each child is added before its own descendants, for example A,
            // A\B, A\B\C, D.
            List<DirectoryInfo> liste = getAllDirsOfDir(dir);
            foreach(DirectoryInfo d in liste)
            {
                dirs.Add(d);
                // relance une recherche sur le repertoire trouvé
                List<DirectoryInfo> ll = getAllSubDirsInfo(d.FullName);
                dirs.AddRange(ll);
            }

            return dirs;
        }
        public static List<string> getAllSubDirs(string dir)
        {
            List<DirectoryInfo> l = getAllSubDirsInfo(dir);
            List<string> ll = new List<string>();
            foreach (DirectoryInfo d in l)
                ll.Add(d.FullName);
            return ll;
        }
        private static List<DirectoryInfo> getAllDirsOfDir(string dir)
        {
            List<DirectoryInfo> dirs = new List<DirectoryInfo>();
            DirectoryInfo directoryInfo = new DirectoryInfo(dir);
            // A folder that cannot be read throws UnauthorizedAccessException, which ends the
            // whole recursive walk.
            DirectoryInfo[] list = directoryInfo.GetDirectories();
            foreach (DirectoryInfo d in list)
                dirs.Add(d);
            return dirs;
        }
        
        /// <summary>
        /// synchronisation des fichiers d'un repertoire avec un autre. 
        /// </summary>
        /// <param name="dirFrom">Repertoire source</param>
        /// <param name="DirTo">Repertoire destination</param>
        /// <param name="deleteExisting">suppression des fichiers avant synchronisation</param>
        /// <returns>Retourne le nombre de fichiers copiés</returns>
        public static int synchFiles(string dirFrom, string DirTo, bool deleteExisting, List<string> logErreur)
        {
            int res = 0;
            // When no list is passed, a local one is used, so messages from that call never reach
            // the caller.
            if(logErreur==null)
                logErreur = new List<string>();
            // Clearing runs before the source is listed. If DirTo and dirFrom are the same folder,
            // nothing is left to copy.
            if(deleteExisting)
                deleteFilesAndDirs(DirTo, logErreur);

            string[] files = getFilesOfDir(dirFrom, "*", true);
            foreach (string f in files)
            {
                try
                {
                    // The source root and one separator are stripped to get the relative path:
                    // with dirFrom "C:\src\" the file "C:\src\a\b.txt" gives "a\b.txt". Trimming
                    // trailing separators first makes "C:\src" and "C:\src\" behave alike.
                    string newFilePath = f.Substring(dirFrom.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);
                    newFilePath = QUAMERAFileNameFunctions.Concat(DirTo, newFilePath);
                    // copy creates missing destination folders and overwrites existing files. A
                    // failure is logged and the loop continues, so res counts only the files that
                    // were copied.
                    copy(f, newFilePath);
                    res++;
                }
                catch
                {
                    logErreur.Add("Echec fichier : " + f);
                }
            }
            return res;

        }

        public static void copy(string fileFrom, string fileTo)
        {
            // The destination folder tree is created first so that File.Copy does not fail on a
            // missing directory. The true flag overwrites an existing target.
            string dir = Path.GetDirectoryName(fileTo);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            File.Copy(fileFrom, fileTo, true);
        }
        public static void move(string fileFrom, string fileTo)
        {
            // The file is copied with overwrite and then the source is deleted. If the delete
            // throws, the file exists in both places and the exception reaches the caller.
            copy(fileFrom, fileTo);
            File.Delete(fileFrom);
        }

        public static void deleteFilesAndDirs(string dir, List<string> logErreur)
        {
            if(logErreur==null)
                logErreur = new List<string>();
            // Folders are deleted in depth-first pre-order, so a parent's recursive delete runs
            // before its children's own entries are reached. A missing dir throws here, outside
            // the try blocks.
            List<string> alldirs = getAllSubDirs(dir);
            foreach (string d in alldirs)
            {
                try
                {
                    Directory.Delete(d, true);
                }
                catch
                {
                    logErreur.Add("Erreur suppression : " + d);
                }
            }
            // After the subfolders, only files directly inside dir are removed, and dir itself is
            // kept.
            string[] files = Directory.GetFiles(dir);
            foreach (string f in files)
            {
                try
                {
                    File.Delete(f);
                }
                catch (Exception)
                {
                    logErreur.Add("Erreur suppression : " + f);
                }
            }
        }


        /// <summary>
        /// Tous les fichiers d'un répertoire
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static string[] getFilesOfDir(string dir)
        {
            return getFilesOfDir(dir, "*", true);
        }


        /// <summary>
        /// Charge un fichier CSV sépérateur ';' ou ',' dans une liste de tableaux de chaines
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static List<string[]> loadFromCSV(string filename)
        {
            List<string[]> list = new List<string[]>();
            // The separator starts as ';' and switches to ',' for good the first time a line has
            // no ';' but does contain a comma. It is never reset for later lines.
            char separator = ';';
            
            // FileMode.Open needs an existing file; otherwise the exception reaches the caller.
            // Closing the reader in finally also closes this stream.
            FileStream fStream = new FileStream(filename, FileMode.Open);
            StreamReader reader = new StreamReader(fStream);
            
            try
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // All double quotes are removed before splitting, so a separator inside a
                    // quoted field still splits it: "a;b";c gives a, b and c.
                    line = QUAMERAString.RemoveGuillemets(line);
                    string[] linevals = line.Split(separator);
                    // For example, "x,y" yields a single field under ';' and so triggers the
                    // switch, while "x" stays a single field under either separator.
                    if (linevals.Length < 2 && line.IndexOf(',') >= 0)
                    {
                        separator = ',';
                        linevals = line.Split(separator);
                    }
                    list.Add(linevals);
                }
            }
            finally
            {
                reader.Close();
            }
            
            return list;
        }

        /// <summary>
        /// enregistre un tableau au format CSV ';'
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filename"></param>
        public static void saveToCSV(List<string[]> list, string filename)
        {
            char separator = ';';
            if (!Directory.Exists(QUAMERAFileNameFunctions.GetDirectory(filename)))
                Directory.CreateDirectory(QUAMERAFileNameFunctions.GetDirectory(filename));
            StreamWriter sWriter = null;
            try
            {
                sWriter = new StreamWriter(filename);
                foreach (string[] valeurs in list)
                {
                    // Fields are joined without quoting or escaping, so a field that contains ';'
                    // reads back through loadFromCSV as extra columns.
                    string line = String.Join(separator.ToString(), valeurs);
                    sWriter.WriteLine(line);
                }
                sWriter.Close();
            }
            finally { if (sWriter != null) sWriter.Close(); }
        }

        /// <summary>
        /// Charge un fichier dans une liste de lignes.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static List<string> loadFromFile(string filename)
        {
            FileStream fStream = null;
            StreamReader reader = null;
            List<string> list = null;
            try
            {
                // Any failure, such as a missing file, denied access or a read error, returns null
                // instead of throwing, so callers must check for null. An empty file gives an
                // empty list.
                fStream = new FileStream(filename, FileMode.Open);
                reader = new StreamReader(fStream);
                string line = null;
                list = new List<string>();
                while ((line = reader.ReadLine()) != null)
                {
                    list.Add(line);
                }
                reader.Close();
                return list;
            }
            catch
            {
                if (reader != null) reader.Close();
                return null;
            }
        }


        /// <summary>
        /// Enregistre une liste de chaines de caractères dans un fichier texte. 
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filename"></param>
        public static void saveToFile(List<string> list, string filename)
        {
            // Folder creation errors are swallowed. If the folder is still missing, the
            // StreamWriter constructor then throws.
            if (!Directory.Exists(QUAMERAFileNameFunctions.GetDirectory(filename)))
            {
                try
                {
                    Directory.CreateDirectory(QUAMERAFileNameFunctions.GetDirectory(filename));
                }
                catch { }
            }
            StreamWriter sWriter = null;
            try
            {
                // StreamWriter(path) replaces any existing file and writes UTF-8 without a
                // byte-order mark. Each entry ends with Environment.NewLine.
                sWriter = new StreamWriter(filename);
                foreach (string line in list)
                {
                    sWriter.WriteLine(line);
                }
                sWriter.Close();
            }
            finally { if (sWriter != null) sWriter.Close(); }
        }

        /// <summary>
        /// Charge un fichier dans une chaine de caractères
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string loadStringFromFile(string filename)
        {
            FileStream fStream = null;
            StreamReader reader = null;
            string text = null;
            try
            {
                fStream = new FileStream(filename, FileMode.Open);
                reader = new StreamReader(fStream);
                // The whole file is read at once, with the encoding detected from a byte-order
                // mark and UTF-8 otherwise. An empty file gives "", while any error gives null.
                text = reader.ReadToEnd();
                reader.Close();
                return text;
            }
            catch
            {
                if (reader != null) reader.Close();
                return null;
            }
        }

        /// <summary>
        /// Enregistre un fichier depuis une chaine de caractères.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="filename"></param>
        public static void saveStringToFile(String str, string filename)
        {
            if (!Directory.Exists(QUAMERAFileNameFunctions.GetDirectory(filename)))
            {
                try
                {
                    Directory.CreateDirectory(QUAMERAFileNameFunctions.GetDirectory(filename));
                }
                catch { }
            }
            StreamWriter sWriter = null;
            try
            {
                // Any existing file is replaced. The string is written exactly as given, with no
                // newline added.
                sWriter = new StreamWriter(filename);

                sWriter.Write(str);

                sWriter.Close();
            }
            finally { if (sWriter != null) sWriter.Close(); }
        }
        
    }
}
