namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Gets called whenever the authentication data changes.
    /// Note: These may not be changed within the call. Just used for other purposes, e.g. Analytics.
    /// </summary>
    public interface IOauthFlowInterceptor
    {
        /// <summary>
        /// Intercepts OAuth requests to tell about authentication changes.
        /// Note: These may not be changed within the call. Just used for other purposes, e.g. Analytics.
        /// </summary>
        void AuthenticationChanging(AcpOAuthEventArgs acpOAuthEventArgs);
    }
}
