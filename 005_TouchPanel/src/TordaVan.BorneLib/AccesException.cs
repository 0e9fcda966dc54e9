/*
 * Exception carrying a codeAcces result, defaulting to NotDefined, and an optional detail string.
 */
using System;
namespace MIVENIX
{
    public class AccesException : Exception
    {
        public codeAcces Code = codeAcces.NotDefined;
        public string info = "";
        public AccesException(codeAcces codeAcces)
            : base(codeAcces.ToString())
        {
            Code = codeAcces;
        }
        public AccesException(codeAcces codeAcces, string v_info)
            : base(codeAccesStr.toString(codeAcces) + " : " + v_info)
        {
            info = v_info;
            Code = codeAcces;
        }
    }
}
