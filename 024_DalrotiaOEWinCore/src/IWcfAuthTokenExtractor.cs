using System.ServiceModel;
using System.ServiceModel.Channels;
using Dalrotia.Acp.Endpoints.NamedPipe;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Extracts an <see cref="NamedPipeAuthenticationToken"/> from a wcf message
    /// </summary>
    public interface IWcfAuthTokenExtractor
    {
        /// <summary>
        /// Extracts the token
        /// </summary>
        /// <param name="message">The message containing the token</param>
        /// <param name="channel">The channel of the connection</param>
        /// <returns>The auth token</returns>
        NamedPipeAuthenticationToken Extract(Message message, IClientChannel channel);
    }
}
