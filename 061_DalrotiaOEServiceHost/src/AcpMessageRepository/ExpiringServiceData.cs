/*
 * Data holder pairing a service model with a user SID and an acronym; it has no behaviour.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class ExpiringServiceData
    {
        public ServiceModel ServiceModel { get; set; }
        public string UserSid { get; set; }
        public string Acronym { get; set; }
    }
}
