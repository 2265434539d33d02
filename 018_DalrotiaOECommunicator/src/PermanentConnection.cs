/*
 * Websocket channel that accepts a server certificate only when it has no SSL policy errors. When
 * the base channel names a protocol, it is forced to TLS 1.2.
 */
using System;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.OE.Communicator
{
    public class PermanentConnection : WebsocketChannel
    {
        public PermanentConnection(Uri uri) : base(uri)
        {
            RemoteCertificateValidationCallback = PermanentConnectionCertificateValidation;
            // A setting of None is left alone, and any other protocol is replaced by Tls12.
            if (SslProtocol != SslProtocols.None)
            {
                SslProtocol = SslProtocols.Tls12;
            }
        }

        private bool PermanentConnectionCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // if no errors, all is good
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            
            // Any policy error, such as a name mismatch or an untrusted chain, rejects the
            // connection.
            return false;
        }
    }
}
