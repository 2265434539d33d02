/*
 * Event data for a newly created service model, paired with the user SID it belongs to. Both
 * values are fixed by the constructor.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public class ServiceModelCreatedEventArgs : EventArgs
    {
        public ServiceModelCreatedEventArgs(ServiceModel serviceModel, string userSid)
        {
            ServiceModel = serviceModel;
            UserSid = userSid;
        }

        public ServiceModel ServiceModel { get; private set; }

        public string UserSid { get; private set; }
    }
}
