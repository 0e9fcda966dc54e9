/*
 * Builds and splits file paths, locates application and per-user data folders, opens text files
 * for writing with optional folder creation, and converts dates to and from file-name text.
 * GetApplicationName and GetApplicationPathFileName throw, so GetProcessName,
 * GetApplicationNameNoExt and the AddToApplicationDataPath forms using the application name throw
 * too. Paths are handled both through System.IO.Path and by plain string work on backslash and
 * slash.
 */
using System;


namespace QUAMERA
{
    public static class QUAMERAFileNameFunctions
    {
        public static string GetProcessName()
        {
            return GetApplicationName();
        }
        public static string GetProcessNameNoExt()
        {
            return GetApplicationNameNoExt();
        }
        public static string GetApplicationName()
        {
            throw new Exception("not implemented for windows CE");
        }
        public static string GetApplicationNameNoExt()
        {
            return System.IO.Path.GetFileNameWithoutExtension(GetApplicationName());
        }
        public static String GetApplicationPathFileName()
        {
            throw new Exception("not implemented for windows CE");
        }
        public static string GetApplicationPath()
        {
            return CodePPC.General.Tools.GetApplicationPath();
        }
        public static String getApplicationStartupPath()
        {
            return "";
        }
        public static string GetDirectory(string pathFileName)
        {
            return System.IO.Path.GetDirectoryName(pathFileName);

        }
        public static string AddToApplicationPath(string filename)
        {
            // Backslashes in filename become the platform separator before combining; a rooted
            // filename makes Path.Combine drop the application path.
            return System.IO.Path.Combine(GetApplicationPath(), filename.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }
        public static string AddToApplicationStartupPath(string filename)
        {
            return getApplicationStartupPath() + "\\" + filename;
        }
        /// <summary>
        /// Joins two parts with one separator unless Directory already ends with \ or /; an empty
        /// or null side returns the other, e.g. ("C:\data", "a.txt") gives C:\data\a.txt on
        /// Windows.
        /// </summary>
        public static string Concat(String Directory, String filename)
        {
            if (Directory == null || Directory == String.Empty)
                return filename;
            else if (filename == null || filename == String.Empty)
                return Directory;
            else if (Directory[Directory.Length - 1] != '\\' & Directory[Directory.Length - 1] != '/')
                return Directory + System.IO.Path.DirectorySeparatorChar + filename;
            else
                return Directory + filename;
        }

        /// <summary>
        /// An empty array gives an empty string; each later part goes through Path.Combine, so a
        /// rooted part restarts the path.
        /// </summary>
        public static string Concat(String[] DirectoryOrFiles)
        {
            string result = "";
            if (DirectoryOrFiles.Length > 0)
                result = DirectoryOrFiles[0];
            for (int i=1; i < DirectoryOrFiles.Length; i++)
            {
                result = System.IO.Path.Combine(result, DirectoryOrFiles[i]); 
            }
            return result;
        }

        
        
        /// <summary>
        /// Appends \folder\file to the user's ApplicationData folder with backslashes whatever the
        /// platform; an empty foldername skips that level.
        /// </summary>
        public static string AddToApplicationDataPath(String foldername,String filename)
        {
            string chaine = "";
            if (foldername != "") chaine = "\\" + foldername;
            chaine += "\\" + filename;
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + chaine;
        }
        public static string AddToApplicationDataPath(String filename)
        {
            string chaine = "";
            string appname = GetApplicationNameNoExt();
            if (appname != "") chaine = "\\" + appname;
            chaine += "\\" + filename;
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + chaine;
        }
        public static string AddToApplicationDataPath_Directory()
        {
            string chaine = "";
            string appname = GetApplicationNameNoExt();
            if (appname != "") chaine = "\\" + appname;
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + chaine;
        }

        /// <summary>
        /// Takes the text after the last \ or /, whichever is further right, e.g. C:\a/b\c.txt
        /// gives c.txt; with no separator LastPos is -1 and the whole string returns, while a
        /// trailing separator gives an empty string.
        /// </summary>
        public static string ExtractFileName(String pathFileName)
        {
            if (pathFileName == "")
                return pathFileName;
            int Posbkshlast = pathFileName.LastIndexOf('\\');
            int Posslshlast = pathFileName.LastIndexOf('/');
            int LastPos = 0;
            if (Posbkshlast.CompareTo(Posslshlast) > 0)
                LastPos = Posbkshlast;
            else
                LastPos = Posslshlast;
            if (LastPos + 1 < pathFileName.Length)
                return pathFileName.Substring(LastPos + 1, pathFileName.Length - 1 - LastPos);
            else
                return "";//il n'y a pas de fichier
        }
        /// <summary>
        /// Keeps everything up to and including the last separator and appends newFileName; a
        /// separator only at index 0, or none, gives newFileName alone.
        /// </summary>
        public static string ReplaceFileName(String pathFileName, string newFileName)
        {
            if (pathFileName == "")
                return pathFileName;
            int Posbkshlast = pathFileName.LastIndexOf('\\');
            int Posslshlast = pathFileName.LastIndexOf('/');
            int LastPos = 0;
            if (Posbkshlast.CompareTo(Posslshlast) > 0)
                LastPos = Posbkshlast;
            else
                LastPos = Posslshlast;
            if (LastPos > 0)
                return pathFileName.Substring(0, LastPos + 1) + newFileName;
            else
                return newFileName;
        }

        public static System.IO.StreamWriter AppendText(string filename, bool createDirIfNotExists)
        {
            // A missing file is created through CreateText; an existing one is opened for
            // appending.
            if (!System.IO.File.Exists(filename))
                return CreateText(filename, createDirIfNotExists);

            else
            {
                if (createDirIfNotExists)
                {
                    string dir = GetDirectory(filename);
                    if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
                }
                return System.IO.File.AppendText(filename);

            }
        }

        /// <summary>
        /// Drops \ / * " | &lt; &gt; from val, e.g. a&lt;b&gt;c gives abc; other characters such as
        /// : and ? are kept.
        /// </summary>
        public static string ExtractNoFileNameChar(String val)
        {
            string result = "";
            foreach (char c in val)
            {
                if (c != '\\' && c != '/' && c != '*'  && c !='"' &&  c != '|' &&  c!= '<' && c!='>')
                    result = result +c;
            }
            return result;
        }

        public static System.IO.StreamWriter CreateText(string filename, bool createDirIfNotExists)
        {
            if (createDirIfNotExists)
            {
                string dir = GetDirectory(filename);
                if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
            }
            return System.IO.File.CreateText(filename);
        }



        
        public static string DeleteFileExt(string filename)
        {
            try
            {
                // Removes from the last dot on, so a.b.txt gives a.b; with no dot LastIndexOf
                // returns -1, Substring throws and the catch returns filename unchanged.
                return filename.Substring(0, filename.LastIndexOf('.'));
            }
            catch
            {
                return filename;
            }
        }
        public static string getFileExtWithPoint(string filename)
        {
            try
            {
                // Returns from the last dot to the end, e.g. a.b.txt gives .txt; with no dot
                // Substring throws and an empty string is returned.
                return filename.Substring(filename.LastIndexOf('.'), filename.Length - filename.LastIndexOf('.'));
            }
            catch
            {
                return "";
            }

        }

        public static String dateToFileName(DateTime adate)
        {
            // Dots stand in for the slashes and colons that file names cannot hold; fileNameToDate
            // parses this exact pattern back with the current culture.
            return adate.ToString(@"dd.MM.yy HH.mm.ss");
        }
        public static DateTime fileNameToDate(string adateFileName)
        {
            return DateTime.ParseExact(adateFileName, @"dd.MM.yy HH.mm.ss",System.Globalization.CultureInfo.CurrentCulture);
        }

        
    }
}
