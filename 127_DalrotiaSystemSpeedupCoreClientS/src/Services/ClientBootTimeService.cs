/*
 * Boot-time client that forwards three operations to the host registered under
 * IBootTimeServiceHost. Each passes its own MethodBase, and only GetHistory sends caller-supplied
 * arguments.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientBootTimeService : ClientBaseService, IBootTimeServiceClient
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IBootTimeServiceHost);
            }
        }

        /// <summary>
        /// The registration name goes to the base class and is sent with every request to pick the
        /// host service instance.
        /// </summary>
        public ClientBootTimeService(string hostServiceRegistrationName)
            : base(hostServiceRegistrationName)
        {
        }

        public BootTimeGetHistoryResponse GetHistory(BootTimeGetHistoryArgs args)
        {
            return SendRequest<BootTimeGetHistoryResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }

        public BootTimeGetSystemStateResponse GetSystemState()
        {
            return SendRequest<BootTimeGetSystemStateResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse EnableCalculation()
        {
            return SendRequest<DefaultResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
