/*
 * Pairs an X509 certificate with the certificate store it belongs in, rejecting a null certificate
 * through Guard.NotNull.
 */
using System.Security.Cryptography.X509Certificates;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class CertificateInfo
    {
        public CertificateInfo(X509Certificate2 certificate, StoreName storeName)
        {
            Certificate = Guard.NotNull(certificate, nameof(certificate));
            StoreName = storeName;
        }

        public X509Certificate2 Certificate { get; }

        public StoreName StoreName { get; }
    }
}
