/*
 * Declares Authenticode signature checks for files, against a built-in signer or a supplied list
 * of public keys, plus a signed-assembly check.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.CertificateTools
{
    internal interface IAuthenticodeVerifier
    {
        AuthenticodeVerificationResult VerifyDalrotiaSignature(string file);
        AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validPublicKeys);
        IEnumerable<string> GetValidPublicKeys();
        bool IsExecutingAssemblySigned();
    }
}
