using System.ServiceModel;
using Dalrotia.Acp.Endpoints.NamedPipe;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Extension to the <see cref="INamedPipeAuthenticationService"/>, can only be used with Wcf, otherwise the given 
    /// authentication token is executed and validated.
    /// </summary>
    public interface IWcfAuthService : INamedPipeAuthenticationService
    {
        /// <summary>
        /// Performs the authentication, validates the authentication token but not the wcf method which should be 
        /// authenticated
        /// </summary>
        /// <param name="token">The token to validate</param>
        /// <param name="channel">The channel to use for validation</param>
        /// <returns>The validation result</returns>
        NamedPipeAuthenticationResult Authenticate(
            NamedPipeAuthenticationToken token,
            ICommunicationObject channel);
    }
}
