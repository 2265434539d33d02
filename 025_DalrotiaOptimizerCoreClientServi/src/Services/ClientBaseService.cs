/*
 * Base class for client-side proxies of host services. A subclass names the host service type and
 * may give a registration name. Each SendRequest overload builds or takes a DefaultArgs and
 * forwards it with the caller's MethodBase through the injected ClientCommunicationService.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Core.Services.Interface;


namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public abstract class ClientBaseService : ServiceCommunicationBase
    {
        #region Properties
        [Dependency]
        public IClientCommunicationService ClientCommunicationService { get; set; }

        protected abstract Type HostServiceType { get; }

        private readonly string _hostServiceRegistrationName;
        /// <summary>
        /// Empty when the parameterless constructor is used; subclasses may override it.
        /// </summary>
        protected virtual string HostServiceRegistrationName
        {
            get
            {
                return _hostServiceRegistrationName;
            }
        }
        #endregion
        public ClientBaseService()
            :this(string.Empty)
        { }

        public ClientBaseService(string hostServiceRegistrationName)
        {
            _hostServiceRegistrationName = hostServiceRegistrationName;
        }

        /// <summary>
        /// Sends a fresh DefaultArgs with no extra data.
        /// </summary>
        public T SendRequest<T>(MethodBase methodBase) where T : DefaultResponse, new()
        {
            return SendRequest<T>(new DefaultArgs(), methodBase);
        }

        public T SendRequest<T, Tgeneric>(MethodBase methodBase) where T : DefaultResponse, new() 
        {
            var arguments = new DefaultArgs();
            // Carries the generic argument by its full type name, for example "System.String" when
            // Tgeneric is string.
            arguments.GenericType = typeof(Tgeneric).FullName;
            return SendRequest<T>(arguments, methodBase);
        }

        public T SendRequest<T>(DefaultArgs arguments, MethodBase methodBase) where T : DefaultResponse, new()
        {
            // Requires ClientCommunicationService to have been injected by the container before
            // any request is sent.
            return ClientCommunicationService.SendRequest<T>(HostServiceType, HostServiceRegistrationName, methodBase, arguments);
        }
    }
}
