/*
 * Serializable request carrying proxy settings as a numeric proxy type plus server and bypass
 * strings.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{

    [Serializable]
    /// <summary>
    /// Arguments to set the proxy settings
    /// </summary>
    public class InternetProxySettingsArgs : DefaultArgs
    {
        /// <summary>
        /// Leaves ProxyType at 0 and both strings null.
        /// </summary>
        public InternetProxySettingsArgs()
        { }
        /// <summary>
        /// Copies the three values as given without checking them, so null strings stay null.
        /// </summary>
        public InternetProxySettingsArgs(uint proxyType,
                                         string proxyServer,
                                         string proxyBypass)
        {
            this.ProxyType = proxyType;
            this.ProxyServer = proxyServer;
            this.ProxyBypass = proxyBypass;
        }
        public uint ProxyType { get; set; }
        public string ProxyServer { get; set; }
        public string ProxyBypass { get; set; }
    }
}
