/*
 * Edits a Windows-style .ini file held entirely as a list of lines. The constructor loads the file
 * if it exists. GetValue and SetValue find a section by its header line and scan up to the next
 * header. Save writes every line back, so comments, blank lines and order are kept. Nothing
 * reaches disk until Save is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace QUAMERA
{
    /// <summary>
    /// Fichier .ini (format Windows) : [section], cle=valeur, commentaires ';'.
    /// Sections et clés sans distinction de casse ; l'ordre et les commentaires sont conservés à l'enregistrement.
    /// </summary>
    public class IniFile
    {
        private string _fileName;
        // lignes du fichier ; une ligne commençant par '[' ouvre une section
        private List<string> _lines = new List<string>();

        public IniFile(string fileName)
        {
            _fileName = fileName;
            // A missing file starts as an empty list; the first Save creates it.
            if (File.Exists(fileName))
                _lines.AddRange(File.ReadAllLines(fileName, Encoding.Default));
        }

        private static string sectionName(string line)
        {
            string l = line.Trim();
            // Returns the text between '[' and the first ']', trimmed, so "[ Main ] ;x" gives
            // "Main"; a line without a ']' is not a header.
            if (l.StartsWith("[") && l.IndexOf(']') > 0)
                return l.Substring(1, l.IndexOf(']') - 1).Trim();
            return null;
        }

        private static bool isKeyLine(string line, string key, out string value)
        {
            value = null;
            string l = line.TrimStart();
            // Comment lines are never taken as keys, even when they contain '='.
            if (l.StartsWith(";") || l.StartsWith("#")) return false;
            int pos = l.IndexOf('=');
            if (pos < 0) return false;
            // Only the text before the first '=' is the key, so "a=b=c" matches key "a" with value
            // "b=c".
            if (!String.Equals(l.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase)) return false;
            value = l.Substring(pos + 1).Trim();
            return true;
        }

        /// <summary>
        /// index de la ligne [section], -1 si absente
        /// </summary>
        private int sectionIndex(string section)
        {
            for (int i = 0; i < _lines.Count; i++)
            {
                string s = sectionName(_lines[i]);
                // If a header appears twice, the first one is used.
                if (s != null && String.Equals(s, section, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// index de la fin de la section (ligne suivant sa dernière ligne)
        /// </summary>
        private int sectionEnd(int start)
        {
            int i = start + 1;
            // Stops at the next header or at the end of the list; for a header at index 3 and the
            // next one at 7, the result is 7.
            while (i < _lines.Count && sectionName(_lines[i]) == null)
                i++;
            return i;
        }

        public bool SectionExists(string section)
        {
            return sectionIndex(section) >= 0;
        }

        public string GetValue(string section, string key)
        {
            return GetValue(section, key, String.Empty);
        }

        public string GetValue(string section, string key, int defaultValue)
        {
            return GetValue(section, key, defaultValue.ToString());
        }

        public string GetValue(string section, string key, string defaultValue)
        {
            int start = sectionIndex(section);
            if (start < 0) return defaultValue;
            int end = sectionEnd(start);
            string value;
            // The first matching key in the section wins; later duplicates in the same section are
            // ignored.
            for (int i = start + 1; i < end; i++)
            {
                if (isKeyLine(_lines[i], key, out value))
                    return value;
            }
            return defaultValue;
        }

        public void SetValue(string section, string key, string value)
        {
            string line = key + "=" + value;
            int start = sectionIndex(section);
            if (start < 0)
            {
                // An unknown section is appended at the end of the file with its single key.
                _lines.Add("[" + section + "]");
                _lines.Add(line);
                return;
            }
            int end = sectionEnd(start);
            string old;
            for (int i = start + 1; i < end; i++)
            {
                if (isKeyLine(_lines[i], key, out old))
                {
                    // The whole line is replaced by key=value, so the old line's spacing and any
                    // trailing text are not kept.
                    _lines[i] = line;
                    return;
                }
            }
            // après la dernière ligne non vide de la section
            while (end > start + 1 && _lines[end - 1].Trim() == "")
                end--;
            // Because trailing blank lines were stepped back over, a blank separator before the
            // next header stays in place. For example, with lines [S], a=1, "", [T], end goes from
            // 3 to 2 and the key is inserted at 2.
            _lines.Insert(end, line);
        }

        public void Save()
        {
            File.WriteAllLines(_fileName, _lines.ToArray(), Encoding.Default);
        }
    }
}
