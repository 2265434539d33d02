/*
 * Translates SecurityProtocolType flags into the matching SslProtocols flags for APIs that take
 * SslProtocols.
 */
using System.Net;
using System.Security.Authentication;

namespace Dalrotia.OE.WinCore
{
    public static class SslProtocolsHelper
    {
        // Tls12 is not supported by Win32OS.  Hence value comes from MSDN for Windows7
        // http://msdn.microsoft.com/en-us/library/system.security.authentication.sslprotocols.aspx
        public const int TLS12Value = 3072;

        public const SecurityProtocolType TLS12 = SecurityProtocolType.Tls12;

        /// <summary>
        /// Only Tls and Tls12 carry over and other bits are dropped, so input with neither yields
        /// SslProtocols.None. Example: Tls | Tls12 maps to SslProtocols.Tls | SslProtocols.Tls12.
        /// </summary>
        public static SslProtocols FromSecurityProtocolType(SecurityProtocolType securityProtocol)
        {
            var protocol = SslProtocols.None;

            if ((securityProtocol & SecurityProtocolType.Tls) == SecurityProtocolType.Tls)
                protocol |= SslProtocols.Tls;

            if ((securityProtocol & SecurityProtocolType.Tls12) == SecurityProtocolType.Tls12)
                protocol |= SslProtocols.Tls12;

            return protocol;
        }
    }
}
