 /*
  * Reply to CreateService, carrying the pipe name for the new service.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class ConnectionCreateServiceResponse : DefaultResponse
    {
        public string PipeName { get; set; }
    }
}
