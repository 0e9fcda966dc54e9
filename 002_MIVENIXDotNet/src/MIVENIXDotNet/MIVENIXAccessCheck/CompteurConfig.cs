/*
 * Holds the settings for each counter as public fields and keeps them in a list container. It
 * converts between the stored service number and its label. It also converts between the
 * comma-separated reader string and an integer array. setLecteurs cleans its input by parsing it
 * with getLecteurs and rebuilding the string, so after that call lecteurs holds only distinct
 * integers in first-seen order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIVENIX
{
    public class CompteurConfigList
    {
        public List<CompteurConfig> compteurs;
        public CompteurConfigList()
        {
            compteurs = new List<CompteurConfig>();
        }
    }
    public class CompteurConfig
    {
        public int com;
        public string lecteurs="";
        public bool actif = true;
        public int id;
        public int idTouchPanel;
        public string designation = "";

        public int service = 1;

        public bool decompte = false;
        public bool virtuel = false;
        public int prestation;

        public void setService(string val)
        {
            // Only the exact label "Réservation" maps to 4. Any other text, including null, yields
            // 1, so getServiceStr reports "Restauration" for every value other than 4.
            if (val == "Réservation")
                this.service = 4;
            else
                this.service = 1;
        }

        public string getServiceStr()
        {
            if (this.service == 4)
                return "Réservation";
            else
                return "Restauration";

        }

        public void setLecteurs(string value)
        {
            // The raw value is stored first because getLecteurs reads the field, not a parameter.
            // For example, "3,x,3,5" parses to [3,5] and is written back as "3,5".
            lecteurs = value;
            int[] ids = getLecteurs();
            lecteurs = "";
            for (int i = 0; i < ids.Length; i++)
            {
                if (i == 0)
                {
                    lecteurs += ids[i].ToString();
                }
                else
                {
                    lecteurs = lecteurs + "," + ids[i].ToString();
                }
            }
        }

        public int[] getLecteurs()
        {
            string[] readerList = this.lecteurs.Split(',');
            List<int> _readerList = new List<int>();
            foreach (string s in readerList)
            {
                try
                {
                    // Entries that fail to parse are dropped by the empty catch, including the
                    // empty entry from an empty string or a trailing comma. A duplicate keeps only
                    // its first position.
                    int id = int.Parse(s);
                    if (!_readerList.Contains(id))
                        _readerList.Add(id);
                }
                catch { }
            }
            return _readerList.ToArray();
        }
    }
}
