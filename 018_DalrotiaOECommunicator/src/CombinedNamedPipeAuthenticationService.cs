/*
 * Accepts a named-pipe client when at least one of the given authorization services authorizes the
 * process named by the token's process Id, and rejects it otherwise. With no services, Any returns
 * false, so every client is rejected.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Communicator
{
    public class CombinedNamedPipeAuthenticationService : INamedPipeAuthenticationService
    {
        private readonly IEnumerable<IProcessAuthorizationService> authenticationServices;

        public CombinedNamedPipeAuthenticationService(params IProcessAuthorizationService[] authenticationServices)
        {
            this.authenticationServices = authenticationServices;
        }

        public NamedPipeAuthenticationResult Authenticate(NamedPipeAuthenticationToken namedPipeAuthenticationToken)
        {
            var processId = namedPipeAuthenticationToken.ProcessId;
            // Any stops at the first service that authorizes. The process is looked up again for
            // each service tried, and GetProcessById throws ArgumentException if no process has
            // that Id.
            if(!authenticationServices.Any(service => service.IsProcessAuthorized(Process.GetProcessById(processId))))
                return NamedPipeAuthenticationResult.Rejected;

            return NamedPipeAuthenticationResult.Accepted;
        }
    }
}
