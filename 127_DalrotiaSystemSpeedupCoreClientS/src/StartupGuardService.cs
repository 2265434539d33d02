/*
 * Client proxy for the startup guard. RememberCurrentState and GetChanges each send their args
 * over the pipe and convert the reply, while Disconnect closes the connection locally.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using System.Reflection;
using System;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    class StartupGuardService : ClientPipeServiceBase, IStartupGuardService
    {
        public override System.Type ServiceRegistrationType
        {
            get
            {
                return typeof(IStartupGuardService);
            }
        }
        /// <summary>
        /// Requires a registration name, which the base class puts into its service-create request.
        /// </summary>
        public StartupGuardService(string serviceRegistrationName)
            : base(serviceRegistrationName)
        {
        }

        /// <summary>
        /// Has the same parameters as the base Disconnect, so it hides that method; it closes the
        /// base connection and returns an empty DefaultResponse.
        /// </summary>
        public DefaultResponse Disconnect()
        {
            base.Disconnect();
            return new DefaultResponse();
        }

        public DefaultResponse RememberCurrentState(StartupGuardRememberCurrentStateArgs args)
        {
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public StartupGuardGetChangesResponse GetChanges(StartupGuardGetChangesArgs args)
        {
            var response = SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<StartupGuardGetChangesResponse>();
            return response;
        }
    }
}
