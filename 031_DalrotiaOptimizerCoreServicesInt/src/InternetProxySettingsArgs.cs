using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Internet proxy settings arguments.
    /// </summary>
    [Serializable]
    public class InternetProxySettingsArgs : DefaultArgs
    {
        /// <summary>
        /// Parameterless constructor leaves every property at its default: zero or null.
        /// </summary>
        public InternetProxySettingsArgs()
        {
        }

        /// <summary>
        /// Internet proxy settings arguments.
        /// </summary>
        /// <param name="proxyType">Proxy setting type</param>
        /// <param name="proxyServer">Proxy Server</param>
        /// <param name="proxyBypass">Proxy Bypass</param>
        public InternetProxySettingsArgs(uint proxyType, string proxyServer, string proxyBypass)
        {
            ProxyType = proxyType;
            ProxyServer = proxyServer;
            ProxyBypass = proxyBypass;
        }

        /// <summary>
        /// Proxy setting type
        /// </summary>       
        public uint ProxyType { get; set; }

        /// <summary>
        /// Proxy Server
        /// </summary>
        public string ProxyServer { get; set; }

        /// <summary>
        /// Proxy Bypass
        /// </summary>
        public string ProxyBypass { get; set; }
    }
}
