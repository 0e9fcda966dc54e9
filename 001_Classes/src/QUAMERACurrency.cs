using System;

namespace QUAMERA
{
    public static class QUAMERACurrency
    {
        /// <summary>
        /// Arrondit (math.Round) à deux decimales
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static decimal RoundCentime(decimal val)
        {
            // Math.Round on decimal rounds halves to even: 2.345 gives 2.34 and 2.355 gives 2.36.
            return Math.Round(val, 2);
        }

        /// <summary>
        /// tronque les centimes
        /// 1.3459 -> 1.34
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static decimal TruncCentime(decimal val)
        {
            // Truncation goes toward zero, so -1.3459 gives -1.34.
            return Math.Truncate(val * 100) / 100;
        }
    }


}
