using System;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Notifies whenever a new access token is provided.
    /// If the user identity changes, i.e. the user logs in or out and new tokens need to be fetched for this new identity
    /// a notification is triggered too. If anonymous and/or the user could not login a notification may also be provided.
    /// The notification contains the new token data and details specifying whether the token got refreshed or fetched
    /// as completely new token and - in case of failure - the error as well.
    /// </summary>
    public interface IAcpOauthNotifier
    {
        /// <summary>
        /// Notifies about new authentication data.
        /// </summary>
        event EventHandler<AcpOAuthEventArgs> NotificationReceived;
    }
}
