// The default web proxy setup the service host calls at start and on log-on (first commit lacks it).
using System.Net;

namespace Dalrotia.OE.WinCore.Proxy
{
    /// <summary>Makes the system's proxy settings the default proxy of every web request the host makes.</summary>
    public sealed class ProxyDetector
    {
        public static ProxyDetector Instance { get; } = new ProxyDetector();

        public void UpdateDefaultWebProxy()
        {
            var proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            WebRequest.DefaultWebProxy = proxy;
        }
    }
}
