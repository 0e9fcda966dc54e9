/*
 * Holds an ordered list of key/value strings that round-trips through one "key=value;key=value"
 * text. The string constructor parses it, setValue adds or replaces pairs, and ToString writes
 * them back with '\', ';' and '=' escaped. Keys are compared exactly. A key set twice keeps its
 * first position and takes the newer value.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace QUAMERA
{
    /// <summary>
    /// Liste de valeurs "cle=valeur;cle=valeur" transmise en complément des objets sérialisés.
    /// '\', ';' et '=' sont précédés de '\' dans les clés et les valeurs.
    /// Un booléen s'écrit "1" ou "0".
    /// </summary>
    public class Complement
    {
        /// <summary>
        /// A List keeps insertion order, which ToString reproduces; indexOf is what keeps keys
        /// unique in it.
        /// </summary>
        private List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();

        public Complement()
        {
        }

        public Complement(string value)
        {
            if (value == null) return;
            StringBuilder key = new StringBuilder();
            StringBuilder val = new StringBuilder();
            StringBuilder current = key;
            bool inValue = false;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // A backslash takes the next character literally, whatever it is; a trailing
                // backslash with nothing after it falls through to the last branch and is kept as
                // is.
                if (c == '\\' && i + 1 < value.Length)
                {
                    current.Append(value[++i]);
                }
                else if (c == '=' && !inValue)
                {
                    inValue = true;
                    current = val;
                }
                else if (c == ';')
                {
                    // Each ';' closes a pair; a pair with an empty key, as in ";;" or "=x", is
                    // dropped by add.
                    add(key.ToString(), val.ToString());
                    key.Length = 0;
                    val.Length = 0;
                    current = key;
                    inValue = false;
                }
                else
                {
                    current.Append(c);
                }
            }
            // The last pair needs no trailing ';'; an empty input reaches here with an empty key
            // and adds nothing.
            add(key.ToString(), val.ToString());
        }

        private void add(string key, string value)
        {
            if (key != "") setValue(key, value);
        }

        private int indexOf(string key)
        {
            for (int i = 0; i < _values.Count; i++)
                if (_values[i].Key == key) return i;
            return -1;
        }

        public bool keyExists(string key)
        {
            return indexOf(key) >= 0;
        }

        /// <summary>
        /// valeur de la clé, "" si elle n'existe pas
        /// </summary>
        public string getValue(string key)
        {
            int i = indexOf(key);
            if (i < 0) return "";
            return _values[i].Value;
        }

        /// <summary>
        /// Replaces the value of an existing key in place or appends a new pair; a null value is
        /// stored as "".
        /// </summary>
        public void setValue(string key, string value)
        {
            KeyValuePair<string, string> kv = new KeyValuePair<string, string>(key, value == null ? "" : value);
            int i = indexOf(key);
            if (i < 0) _values.Add(kv);
            else _values[i] = kv;
        }

        public void setValue(string key, bool value)
        {
            setValue(key, value ? "1" : "0");
        }

        private static string escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace(";", "\\;").Replace("=", "\\=");
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in _values)
            {
                if (sb.Length > 0) sb.Append(';');
                sb.Append(escape(kv.Key)).Append('=').Append(escape(kv.Value));
            }
            return sb.ToString();
        }
    }
}
