/*
 * Event arguments holding the user SID passed to the constructor, read-only to other code
 * afterwards.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public class ManifestUpdatedEventArgs : EventArgs
    {
        public ManifestUpdatedEventArgs(string userSid)
        {
            this.UserSid = userSid;
        }

        public string UserSid { get; private set; }
    }
}
