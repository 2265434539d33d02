using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;
namespace Dalrotia.OE.CertificateTools
{
    /// <summary>
    /// Local interface for the AuthenticodeVerifier class.
    /// </summary>
    internal interface IAuthenticodeVerifier
    {
        /// <summary>
        /// Checks a file against the Dalrotia signing keys; the per-key check below takes the
        /// accepted public keys explicitly.
        /// </summary>
        AuthenticodeVerificationResult VerifyDalrotiaSignature(string file);

        AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validPublicKeys);

        IEnumerable<string> GetValidPublicKeys();

        bool IsExecutingAssemblySigned();
    }
}
