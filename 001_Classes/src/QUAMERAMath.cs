using System;

namespace QUAMERA
{
    public static class QUAMERAMath
    {

        /// <summary>
        /// Divise en evitant la divsion par zero
        /// </summary>
        /// <param name="diviser"></param>
        /// <param name="par"></param>
        /// <returns></returns>
        public static double divide(int diviser, int par)
        {
            // A zero divisor returns 0 instead of infinity, so 0/5 and 5/0 look the same to
            // callers.
            if (par != 0) return (double)diviser / (double)par;
            return 0;
        }
        /// <summary>
        /// retourne la valeur entière superieure (arrondi sup)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static int arrondiSup(double val)
        {
            // Rounds toward positive infinity: -1.5 gives -1.
            return (int)(Math.Ceiling(val));
        }
        /// <summary>
        /// retourne la valeur entière inferieure (arrondi inf)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static int arrondiInf(double val)
        {
            // Rounds toward negative infinity: -1.5 gives -2.
            return (int)(Math.Floor(val));
        }
        /// <summary>
        /// retourne la valeur entière la plus proche (arrondi le plus proche)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static int arrondiProche(double val)
        {
            // Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
            return (int)(Math.Round(val));
        }

    }
}
