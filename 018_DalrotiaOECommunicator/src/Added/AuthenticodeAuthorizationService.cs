// Written for the build: the pipe check of the launcher's communicator pipe (ConnectionManager); first commit lacks it.
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Communicator
{
    /// <summary>Accepts a pipe client whose process passes the composed Authenticode check (the service host's).</summary>
    public class AuthenticodeAuthorizationService : CombinedNamedPipeAuthenticationService
    {
        public AuthenticodeAuthorizationService()
            : base(DiContainer.CompositionContainer.GetExportedValue<IAuthenticodeProcessAuthorizationService>())
        {
        }
    }
}
