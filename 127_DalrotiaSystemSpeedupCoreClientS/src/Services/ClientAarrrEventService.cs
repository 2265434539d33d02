/*
 * Client proxy that forwards three event reports (heartbeat, app open and feature used) to the
 * host interface named by HostServiceType. Each method hands SendRequest its own MethodBase, and
 * FeatureUsed also passes its arguments.
 */
using System;
using System.Security.Principal;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Services.Interface.Arguments;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientAarrrEventService : ClientBaseService, IAarrrEventServiceClient
    {
        /// <summary>
        /// Names the host interface that these proxied calls correspond to.
        /// </summary>
        protected override Type HostServiceType
        {
            get { return typeof(IAarrrEventServiceHost); }
        }

        public DefaultResponse Heartbeat()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse AppOpen()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse FeatureUsed(FeatureUsedArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
