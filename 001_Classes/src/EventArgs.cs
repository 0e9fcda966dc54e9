/*
 * Event argument classes that pass handlers either one message string or one QUAMERAPaperStatut
 * value; two of them carry no data.
 */
using System;

namespace QUAMERA
{
    public class MsgEventArgs : EventArgs
    {
        public string msg;

        public MsgEventArgs(string msg)
        {
            this.msg = msg;
        }
    }

    public class IntEventArgs : EventArgs
    {
    }

    public class ProgressPourcentEventArgs : EventArgs
    {
    }

    public class QUAMERAPaperStatutEventArgs : EventArgs
    {
        public QUAMERAPaperStatut statut;

        public QUAMERAPaperStatutEventArgs(QUAMERAPaperStatut statut)
        {
            this.statut = statut;
        }
    }
}
