 /*
  * Arguments for CreateService: the service type as a string and the client's process id.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class ConnectionCreateServiceArgs : DefaultArgs
    {
        public string ServiceType { get; set; }
        public int ClientProcessId { get; set; }
    }
}
