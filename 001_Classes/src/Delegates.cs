/*
 * Delegate signatures used for events that carry a bool, a message, an integer or a percentage,
 * plus a progress callback that returns a bool.
 */
using System;

namespace QUAMERA
{
    public delegate void EventBool(bool val);
    public delegate void EventMessage(string val);

   public delegate void MsgEventHandler(Object sender, MsgEventArgs e);
    public delegate void IntEventHandler(Object sender, IntEventArgs e);

    public delegate void ProgressPourcentDelegate(Object sender, ProgressPourcentEventArgs e);
        
    public delegate bool ProgressDelegate(int max, int pos, string newMsg);

}
