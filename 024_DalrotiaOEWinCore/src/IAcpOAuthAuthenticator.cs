/*
 * Contract for starting an authentication and receiving its result through Authenticated.
 */
using System;

namespace Dalrotia.OE.WinCore
{
    public interface IAcpOAuthAuthenticator
    {
        event EventHandler<AcpOAuthEventArgs> Authenticated;

        void Authenticate(string partnerId, string deviceId);
    }
}
