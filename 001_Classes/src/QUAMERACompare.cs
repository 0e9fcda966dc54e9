using System;

namespace QUAMERA
{
    /// <summary>
    /// Extension methods, so they are called as value.In(set).
    /// </summary>
    static public class QUAMERACompare
    {
        /// <summary>
        /// teste si l'objet se trouve dans la liste
        /// </summary>
        /// <param name="o"></param>
        /// <param name="ensemble"></param>
        /// <returns></returns>
        public static bool In(this Object o, Object[] ensemble)
        {
            // An empty set returns false, and a null set throws when iterated.
            foreach (object obj in ensemble)
            {
                try
                {
                    // A null entry throws on Equals; the empty catch skips it and the search goes
                    // on.
                    if (obj.Equals(o)) return true;
                }
                catch { }
            }
            return false;

        }
        /// <summary>
        /// teste si l'objet se trouve dans la liste
        /// </summary>
        /// <param name="intVal"></param>
        /// <param name="ensemble"></param>
        /// <returns></returns>
        public static bool In(this int intVal, int[] ensemble)
        {
            // Exact int match; an empty array returns false.
            foreach (int val in ensemble)
            {
                try
                {
                    if (val == intVal) return true;
                }
                catch { }
            }
            return false;

        }

    }
}
