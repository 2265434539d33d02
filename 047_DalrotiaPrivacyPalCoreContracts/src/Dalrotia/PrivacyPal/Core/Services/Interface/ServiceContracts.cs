/*
 * Messages for opening a service connection: a request naming the service type, a reply with a
 * pipe name, and a ping reply.
 */
using System;

using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Services.Interface
{
    [Serializable()]
    public class ServiceCreateResponse
        : DefaultResponse
    {
        /// 
        /// Indicates wether a service connection was opened.
        /// 
        public bool Success { get; set; }

        /// 
        /// Name of the pipe of the service connection.
        /// 
        public string PipeName { get; set; }
    }

    [Serializable()]
    public class ServiceCreateRequest
        : Message
    {
        public string ServiceType { get; set; }
        public EStartInfo ServiceStartInfo { get; set; }
        public string ServiceRegistrationName { get; set; }
        public int ClientProcessId { get; set; }

        /// <summary>
        /// Both other constructors chain here, so ClientProcessId is 0 unless they override it.
        /// </summary>
        public ServiceCreateRequest() : base()
        {
            ClientProcessId = 0;
        }

        /// <summary>
        /// Keeps only type.FullName; a null type throws NullReferenceException, and the
        /// registration name stays null.
        /// </summary>
        public ServiceCreateRequest(Type type) : this()
        {
            ServiceType = type.FullName;
        }

        /// <summary>
        /// No constructor sets ServiceStartInfo, so it keeps its default.
        /// </summary>
        public ServiceCreateRequest(Type type, string name, int processId) : this()
        {
            ServiceType = type.FullName;
            ServiceRegistrationName = name;
            ClientProcessId = processId;
        }

    }

    [Serializable()]
    public class PingResponse
        : DefaultResponse
    {
        /// 
        /// Indicates wether a service connection was opened.
        /// 
        public bool Success { get; set; }
    }
}
