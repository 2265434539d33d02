/*
 * Authorizes a process only when both injected checks, the admin check and the Authenticode check,
 * accept the same Process object.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IAuthenticodeAdminProcessAuthorizationService))]
    public class AuthenticodeAdminProcessAuthorizationService : IAuthenticodeAdminProcessAuthorizationService
    {
        private readonly IAdminProcessAuthorizationService adminProcessAuthorizationService;
        private readonly IAuthenticodeProcessAuthorizationService authenticodeProcessAuthorizationService;

        [ImportingConstructor]
        public AuthenticodeAdminProcessAuthorizationService(IAdminProcessAuthorizationService adminProcessAuthorizationService, IAuthenticodeProcessAuthorizationService authenticodeProcessAuthorizationService)
        {
            this.authenticodeProcessAuthorizationService = authenticodeProcessAuthorizationService;
            this.adminProcessAuthorizationService = adminProcessAuthorizationService;
        }

        public bool IsProcessAuthorized(Process process)
        {
            // The && short-circuits, so the Authenticode check never runs for a process that has
            // already failed the admin check. Both checks must return true for the result to be
            // true.
            return adminProcessAuthorizationService.IsProcessAuthorized(process) && authenticodeProcessAuthorizationService.IsProcessAuthorized(process);
        }
    }
}
