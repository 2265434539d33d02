using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.OE.Systray.CertificateTools
{
    /// <summary>
    /// The result of an Authenticode verification.
    /// </summary>
    internal class AuthenticodeVerificationResult
    {
        /// <summary>
        /// Certificate stays null when this constructor is used.
        /// </summary>
        public AuthenticodeVerificationResult(AuthenticodeError error)
        {
            Error = error;
        }

        /// <summary>
        /// Internal, so only code in this assembly can attach the signer's certificate to a result.
        /// </summary>
        internal AuthenticodeVerificationResult(AuthenticodeError error, X509Certificate2 certificate)
            : this(error)
        {
            Certificate = certificate;
        }

        /// <summary>
        /// The result's success state.
        /// </summary>
        public bool IsSuccessful => Error == AuthenticodeError.Success;

        /// <summary>
        /// The code signing certificate of the vendor. Contains the code signing
        /// certificate of the code signer.
        /// </summary>
        internal X509Certificate2 Certificate { get; set; }

        /// <summary>
        /// Holds the actual verification error, regardless of the result of the 
        /// verification.
        /// </summary>
        public AuthenticodeError Error { get; set; }

        /// <summary>
        /// The result of the Authenticode signature check.
        /// </summary>
        public uint TrustCheckResult { get; set; }

        /// <summary>
        /// The last error of the 'trust verification' call, if necessary.
        /// </summary>
        public int LastWin32Error { get; set; }
    }
}
