/*
 * Event arguments carrying one Session, set in the constructor and read-only to other code
 * afterwards.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public class DesktopApplicationDictionaryChangedEventArgs : EventArgs
    {
        public DesktopApplicationDictionaryChangedEventArgs(Session userSession)
        {
            UserSession = userSession;
        }

        public Session UserSession { get; private set; }
    }
}
