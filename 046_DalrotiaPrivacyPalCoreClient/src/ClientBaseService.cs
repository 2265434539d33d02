/*
 * Base for client proxies: each subclass names its host contract in HostServiceType, and both
 * SendRequest overloads pass that type, the calling method and the arguments (empty DefaultArgs
 * when none are given) to the injected communication service, returning its typed reply.
 */
using System;
using System.Reflection;
using Dalrotia.PrivacyPal.Core.Contracts;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public abstract class ClientBaseService
    {
        protected abstract Type HostServiceType { get; }

        [Dependency]
        public IClientCommunicationService ClientCommunicationService { get; set; }

        public T SendRequest<T>(MethodBase methodBase) where T : DefaultResponse, new()
        {
            return SendRequest<T>(new DefaultArgs(), methodBase);
        }

        public T SendRequest<T>(DefaultArgs arguments, MethodBase methodBase) where T : DefaultResponse, new()
        {
            return ClientCommunicationService.SendRequest<T>(HostServiceType, methodBase, arguments);
        }
    }
}
