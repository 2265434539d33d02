/*
 * Base for the client-side service proxies. Each subclass names a host interface through
 * HostServiceType, and every SendRequest overload ends in the three-argument form. That form
 * forwards the type, the registration name, the caller's MethodBase and the arguments to the
 * injected ClientCommunicationService.
 */
using System;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public abstract class ClientBaseService : ServiceCommunicationBase
    {
        private readonly string _hostServiceRegistrationName;

        /// <summary>
        /// Filled by Unity property injection, so it is null until the container builds the object,
        /// and any SendRequest call made before that fails.
        /// </summary>
        [Dependency]
        public IClientCommunicationService ClientCommunicationService { get; set; }

        protected virtual string HostServiceRegistrationName
        {
            get
            {
                return _hostServiceRegistrationName;
            }
        }

        protected abstract Type HostServiceType { get; }

        public ClientBaseService() : this(string.Empty)
        {
        }

        public ClientBaseService(string hostServiceRegistrationName)
        {
            _hostServiceRegistrationName = hostServiceRegistrationName;
        }

        public T SendRequest<T>(MethodBase methodBase) where T : DefaultResponse, new()
        {
            return SendRequest<T>(new DefaultArgs(), methodBase);
        }

        /// <summary>
        /// Records the full name of Tgeneric in DefaultArgs.GenericType and otherwise sends default
        /// arguments.
        /// </summary>
        public T SendRequest<T, Tgeneric>(MethodBase methodBase) where T : DefaultResponse, new()
        {
            var args = new DefaultArgs { GenericType = typeof(Tgeneric).FullName };
            return SendRequest<T>(args, methodBase);
        }

        /// <summary>
        /// Callers pass MethodBase.GetCurrentMethod(), so the calling method itself is what gets
        /// forwarded to identify the host operation.
        /// </summary>
        public T SendRequest<T>(DefaultArgs arguments, MethodBase methodBase) where T : DefaultResponse, new()
        {
            return ClientCommunicationService.SendRequest<T>(HostServiceType, HostServiceRegistrationName,
                                                             methodBase, arguments);
        }
    }
}
