/*
 * Client-side proxy for IInternetProxySettingsService: Update sends its args over the pipe
 * connection that ClientPipeServiceBase sets up, and turns the reply into a DefaultResponse.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using System.Reflection;
using System;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    class InternetProxySettingsService : ClientPipeServiceBase, IInternetProxySettingsService
    {
        public override System.Type ServiceRegistrationType
        {
            get
            {
                return typeof(IInternetProxySettingsService);
            }
        }

        public DefaultResponse Update(InternetProxySettingsArgs args)
        {
            // GetCurrentMethod must be called here, inside Update itself; moved into a helper, it
            // would report the helper instead.
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }
    }
}
