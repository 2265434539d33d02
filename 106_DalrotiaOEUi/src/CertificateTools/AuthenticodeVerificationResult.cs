/*
 * Carries the outcome of an Authenticode check: an error code, where Success means it passed, plus
 * the signer certificate on an unknown-signer result and the raw trust result and Win32 error when
 * the signature is invalid.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.OE.Ui.CertificateTools
{
    internal class AuthenticodeVerificationResult
    {
        public AuthenticodeVerificationResult(AuthenticodeError error)
        {
            Error = error;
        }

        internal AuthenticodeVerificationResult(AuthenticodeError error, X509Certificate2 certificate) :
            this(error)
        {
            Certificate = certificate;
        }

        public bool IsSuccessful
        {
            get { return Error == AuthenticodeError.Success; }
        }

        internal X509Certificate2 Certificate { get; set; }

        public AuthenticodeError Error { get; set; }

        public uint TrustCheckResult { get; set; }

        public int LastWin32Error { get; set; }
    }
}
