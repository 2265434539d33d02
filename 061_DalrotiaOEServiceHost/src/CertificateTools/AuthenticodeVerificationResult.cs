using System;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.OE.ServiceHost.CertificateTools
{
    /// <summary>
    /// Result of the AuthenticodeVerification.
    /// </summary>
    internal class AuthenticodeVerificationResult
    {
        /// <summary>
        /// Certificate stays null when only an error is given.
        /// </summary>
        public AuthenticodeVerificationResult(AuthenticodeError error)
        {
            this.Error = error;
        }

        internal AuthenticodeVerificationResult(AuthenticodeError error, X509Certificate2 certificate)
            : this(error)
        {
            this.Certificate = certificate;
        }
        
        /// <summary>
        ///     Gets a value indicating whether the credential is successfully validated.
        /// </summary>
        public bool IsSuccessful => this.Error == AuthenticodeError.Success;

        /// <summary>
        ///     Gets or sets the certificate, if valid.
        /// </summary>
        internal X509Certificate2 Certificate { get; set; }

        /// <summary>
        ///     Gets or sets the error code.
        /// </summary>
        public AuthenticodeError Error { get; set; }

        /// <summary>
        ///     Gets or sets the underlying API trust check result.
        /// </summary>
        public UInt32 TrustCheckResult { get; set; }

        /// <summary>
        ///     Gets or sets the Win32 error number.
        /// </summary>
        public Int32 LastWin32Error { get; set; }
    }
}
