/*
 * Sends events to the host behind IMixpanelServiceHost; SendEvent forwards its args unchanged.
 */
using System;
using Dalrotia.Optimizer.Core.Services.Interface;
using System.Reflection;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class MixpanelService : ClientBaseService, IMixpanelServiceClient
    {
        protected override Type HostServiceType
        {
            get { return typeof(IMixpanelServiceHost); }
        }

        /// <summary>
        /// The registration name is handed to the base constructor as it is; this type adds no
        /// setup of its own.
        /// </summary>
        public MixpanelService(String hostServiceRegistrationName) : base(hostServiceRegistrationName)
        {

        }

        public DefaultResponse SendEvent(MixpanelSendEventArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
