/*
 * Event arguments carrying the Session that became active, set once in the constructor and
 * read-only to other code afterwards.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public class ActiveSessionChangedEventArgs : EventArgs
    {
        public ActiveSessionChangedEventArgs(Session newActiveSession)
        {
            NewActiveSession = newActiveSession;
        }

        public Session NewActiveSession { get; private set; }
    }
}
