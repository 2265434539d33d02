/*
 * Carries the outcome of one signature check. IsSuccessful is true only for
 * AuthenticodeError.Success. TrustCheckResult and LastWin32Error are filled when WinTrust rejects
 * the file, and Certificate is set when the signer's name is not accepted.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
    internal class AuthenticodeVerificationResult
    {
        public AuthenticodeVerificationResult(AuthenticodeError error)
        {
            Error = error;
        }

        internal AuthenticodeVerificationResult(AuthenticodeError error, X509Certificate2 certificate)
            : this(error)
        {
            Certificate = certificate;
        }

        public bool IsSuccessful => Error == AuthenticodeError.Success;

        public AuthenticodeError Error { get; set; }

        public uint TrustCheckResult { get; set; }

        public int LastWin32Error { get; set; }

        internal X509Certificate2 Certificate { get; set; }
    }
}
