namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using System;
    using Infrastructure.Communication.Interface;

    #endregion


    /// <summary>
    /// Tells the host how the caller intends to use the service it asks for.
    /// </summary>
    [Serializable]
    public enum EStartInfo
    {
        //  The service is used from a client only.
        Implicit,

        //  The client application and the host are the same, e.g. Test apps, Gui Test.
        Explicit,

        //  A connection to the service can be made later.
        Delayed
    } ;

    [Serializable]
    public class ServiceCreateResponse : DefaultResponse
    {
        //  Indicates the success of the service creation request.
        public bool Success { get; set; }

        //  Used by the client to connect to the service.
        public string PipeName { get; set; }
    }

    /// <summary>
    /// Request sent through the connection service to have the host create a service and return its
    /// pipe name.
    /// </summary>
    [Serializable]
    public class ServiceCreateRequest : Message
    {
        public ServiceCreateRequest()
        {
        }

        /// <summary>
        /// Only the full type name is sent, so both sides must resolve the same type name.
        /// </summary>
        public ServiceCreateRequest(Type type)
            : this()
        {
            ServiceType = type.FullName;
        }

        /// <summary>
        /// The registration name tells apart several services in one host, and the process id
        /// identifies the client.
        /// </summary>
        public ServiceCreateRequest(Type type, string name, int processId)
            : this()
        {
            ServiceType = type.FullName;
            ServiceRegistrationName = name;
            ClientProcessId = processId;
        }

        //  The namespace-qualified type name of the service host.
        public string ServiceType { get; set; }

        //  Indicates service usage.
        public EStartInfo ServiceStartInfo { get; set; }

        //  The name used to identify the service host hosting more than one services.
        public string ServiceRegistrationName { get; set; }

        //  The process id of the client.
        public int ClientProcessId { get; set; }
    }

    //  This response is used to notify the client whether the service is available for connection and use.
    [Serializable]
    public class PingResponse : DefaultResponse
    {
        public bool Success { get; set; }
    }
}
