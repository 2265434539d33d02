/*
 * Client proxy for the boot-time host service: each method sends a request named after itself
 * through SendRequest and returns the host's typed reply directly, with no background waiting or
 * events.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class ClientBootTimeService : ClientBaseService, IBootTimeServiceClient, IBootTimeServiceBase
    {
        protected override Type HostServiceType
        {
            get { return typeof (IBootTimeServiceHost); }
        }

        /// <summary>
        /// The host registration name comes in through the constructor, whereas the cleaner
        /// services override a property instead.
        /// </summary>
        public ClientBootTimeService(string hostServiceRegistrationName)
            : base(hostServiceRegistrationName)
        {
        }

        public BootTimeGetHistoryResponse GetHistory(BootTimeGetHistoryArgs args)
        {
            return SendRequest<BootTimeGetHistoryResponse>(args, MethodBase.GetCurrentMethod());
        }

        public BootTimeGetSystemStateResponse GetSystemState()
        {
            return SendRequest<BootTimeGetSystemStateResponse>(MethodBase.GetCurrentMethod());
        }
    }
}
