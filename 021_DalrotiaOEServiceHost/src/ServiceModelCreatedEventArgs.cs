/*
 * Event data pairing a created service model with its user's SID. Both are set once in the
 * constructor and read-only afterwards.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class ServiceModelCreatedEventArgs : EventArgs
    {
        public ServiceModelCreatedEventArgs(ServiceModel serviceModel, string userSid)
        {
            this.ServiceModel = serviceModel;
            this.UserSid = userSid;
        }

        public ServiceModel ServiceModel { get; private set; }
        public string UserSid { get; private set; }
    }
}
