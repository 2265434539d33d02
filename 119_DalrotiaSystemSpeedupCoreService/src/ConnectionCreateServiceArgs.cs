using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Asks for a service by type and registration name for a client process.
    /// </summary>
    [Serializable]
    public class ConnectionCreateServiceArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the type of the service.
        /// </summary>
        /// <value>
        /// The type of the service.
        /// </value>
        public string ServiceType { get; set; }

        /// <summary>
        /// Gets or sets the name of the service registration.
        /// </summary>
        /// <value>
        /// The name of the service registration.
        /// </value>
        public string ServiceRegistrationName { get; set; }

        /// <summary>
        /// Gets or sets the client process id.
        /// </summary>
        public int ClientProcessId { get; set; }
    }
}
