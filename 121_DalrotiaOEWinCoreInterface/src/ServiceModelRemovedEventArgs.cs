/*
 * Event data for a removed service model: the service identifier, the user SID and an IsLast flag.
 * All three are set once in the constructor and are read-only afterwards.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public class ServiceModelRemovedEventArgs : EventArgs
    {
        public ServiceModelRemovedEventArgs(string serviceIdentifier, string userSid, bool isLast)
        {
            ServiceIdentifier = serviceIdentifier;
            UserSid = userSid;
            IsLast = isLast;
        }

        public string ServiceIdentifier { get; private set; }
        public string UserSid { get; private set; }
        public bool IsLast { get; private set; }
    }
}
