using System.Collections.Generic;
using System.Diagnostics;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.CertificateTools
{
    /// <summary>
    /// Verifies authenticode signatures
    /// </summary>
    internal interface IAuthenticodeVerifier
    {
        /// <summary>
        /// Verifies the signature of the executable of a process
        /// </summary>
        /// <param name="process">The process</param>
        /// <param name="validCommonNames">Accepted signer common names</param>
        /// <returns>The verification result</returns>
        AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames);

        /// <summary>
        /// Verifies the signature of a file
        /// </summary>
        /// <param name="file">The file</param>
        /// <param name="validCommonNames">Accepted signer common names</param>
        /// <returns>The verification result</returns>
        AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames);
    }
}
