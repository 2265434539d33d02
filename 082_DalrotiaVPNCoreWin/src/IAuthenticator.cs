/*
 * Contract for an access-token source that raises a change event, refreshes the token and reports
 * authentication.
 */
using System;

namespace Dalrotia.VPN.Core.Win
{
    public interface IAuthenticator
    {
        event EventHandler AccessTokenChanged;
        string AccessToken { get; }
        string AccessTokenSha1 { get; }
        void RefreshAccessToken();

        bool IsAuthenticated();
    }
}
