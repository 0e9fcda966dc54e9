/*
 * Event data reporting the codeAcces result of an access check and the reader it concerns; both
 * values are fixed at construction and read-only afterwards.
 */
using System;

namespace MIVENIX
{
    public class CheckAccesEventArgs:EventArgs
    {
        int _readerID;
        public int readerID
        {
            get { return _readerID; }
        }

        codeAcces _codeRetour;
        public codeAcces codeRetour
        {
            get { return _codeRetour; }
        }

        public CheckAccesEventArgs(codeAcces v_codeRetour, int v_readerID)
            : base()
        {
            _codeRetour = v_codeRetour;
            _readerID = v_readerID;
        }
    }
}
