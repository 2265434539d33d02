/*
 * Websocket channel that accepts a server certificate only when TLS validation reports no policy
 * errors. When an SSL protocol is already set, it replaces that protocol with the ones enabled in
 * ServicePointManager.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.Communicator
{
    public class PermanentConnectionWebsocket : WebsocketChannel
    {
        public PermanentConnectionWebsocket(Uri uri) : base(uri)
        {
            this.RemoteCertificateValidationCallback = PermanentConnectionCertificateValidation;
            if (SslProtocol != System.Security.Authentication.SslProtocols.None)
            {
                SslProtocol = SslProtocolsHelper.FromSecurityProtocolType(ServicePointManager.SecurityProtocol);
            }
        }

        private bool PermanentConnectionCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // Any policy error rejects the connection.
            return false;
        }
    }
}
