/*
 * Event data naming an individual by numeric id and, optionally, the reader involved. readerID
 * stays 0 with the one-argument constructor, and serialCommandNum can be set through its property
 * after construction.
 */
using System;

namespace MIVENIX
{
    public class IndividuEventArgs: EventArgs
    {
        long _id;
        public long id
        {
            get { return _id; }
        }

        int _readerID;
        public int readerID
        {
            get { return _readerID; }
        }

        int _serialCommandNum;

        public IndividuEventArgs(long v_id)
            : base()
        {
            _id = v_id;
        }

        public IndividuEventArgs(long v_id, int v_readerID)
            : base()
        {
            _id = v_id;
            _readerID = v_readerID;
        }

        public int serialCommandNum
        {
            get { return _serialCommandNum; }
            set { _serialCommandNum = value; }
        }
    }
}
