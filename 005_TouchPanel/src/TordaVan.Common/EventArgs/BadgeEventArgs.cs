/*
 * Event data for a badge read: badge text, reader id, and optionally a reader head number and an
 * error code, all fixed at construction. serialCommandNum and isBadgeNumClient are the only
 * settable members, so handlers can fill them in after the object is created.
 */
using System;

namespace MIVENIX
{
    public class BadgeEventArgs:EventArgs
    {
        public const int ReaderHeadNum_SerialCommand_defaut = 100;
        string _badge;
        public string badge
        {
            get { return _badge; }
        }

        int _readerID;
        public int readerID
        {
            get { return _readerID; }
        }

        int _readerHeadNum;
        public int readerHeadNum
        {
            get { return _readerHeadNum; }
        }

        int _serialCommandNum;
        public int serialCommandNum
        {
            get { return _serialCommandNum; }
            set { _serialCommandNum = value; }
        }

        /// <summary>
        /// Stays NotDefined unless the four-argument constructor supplies an error code.
        /// </summary>
        codeAcces _codeErreur = codeAcces.NotDefined;
        public codeAcces codeErreur//Gestion des erreur de la lecture avec 2 lecteurs au lieu d'un avec 2 tetes  ; De facon generale
        {
            get { return _codeErreur; }
        }
        public BadgeEventArgs(string v_badge, int v_readerID) : base()
        {
            _badge = v_badge;
            _readerID = v_readerID;
        }

        bool _isBadgeNumClient;
        public bool isBadgeNumClient
        {
            get { return _isBadgeNumClient; }
            set { _isBadgeNumClient = value; }
        }

        /// <summary>
        /// Sets the client-number flag but no head number, which stays 0.
        /// </summary>
        public BadgeEventArgs(string v_badge, int v_readerID, bool v_isBadgeNumClient)
            : base()
        {
            _badge = v_badge;
            _readerID = v_readerID;
            _isBadgeNumClient = v_isBadgeNumClient;
        }

        /// <summary>
        /// Only the badge is set; readerID and readerHeadNum keep their default of 0.
        /// </summary>
        public BadgeEventArgs(string v_badge)
            : base()
        {
            _badge = v_badge;
        }

        /// <summary>
        /// Chains through the two-argument constructor, so badge and reader id are set before the
        /// head number.
        /// </summary>
        public BadgeEventArgs(string v_badge, int v_readerID, int v_readerHeadNum)
            : this(v_badge, v_readerID)
        {
            _readerHeadNum = v_readerHeadNum;
        }

        /// <summary>
        /// Chains through the three-argument constructor, so all earlier fields are set before the
        /// error code.
        /// </summary>
        public BadgeEventArgs(string v_badge, int v_readerID, int v_readerHeadNum,codeAcces v_codeErreur)
            : this(v_badge, v_readerID, v_readerHeadNum)
        {
             _codeErreur = v_codeErreur;
        }
    }
}
