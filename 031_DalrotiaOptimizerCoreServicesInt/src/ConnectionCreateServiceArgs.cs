/*
 * Names a service type and a registration name, and carries the id of the client process asking
 * for the service.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ConnectionCreateServiceArgs : DefaultArgs
    {
        public string ServiceType { get; set; }

        public string ServiceRegistrationName { get; set; }

        public int ClientProcessId { get; set; }
    }
}
