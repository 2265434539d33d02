// The pipe check of the launcher's communicator pipe (ConnectionManager); first commit lacks it.
// It is also the WCF check ConnectionManager imports as IWcfAuthService: the caller's process must be Authenticode-signed.
using System.ComponentModel.Composition;
using System.ServiceModel;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IWcfAuthService))]
    public class AuthenticodeAuthorizationService : CombinedNamedPipeAuthenticationService, IWcfAuthService
    {
        public AuthenticodeAuthorizationService()
            : base(DiContainer.CompositionContainer.GetExportedValue<IAuthenticodeProcessAuthorizationService>())
        {
        }

        public NamedPipeAuthenticationResult Authenticate(NamedPipeAuthenticationToken token, ICommunicationObject channel) => Authenticate(token);
    }
}
