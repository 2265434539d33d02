/*
 * Declares signature verification for a running process or a file path, each given the accepted
 * common names and returning an AuthenticodeVerificationResult.
 */
using Dalrotia.OE.WinCore.Interface;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dalrotia.OE.UiCore.CertificateTools
{
    internal interface IAuthenticodeVerifier
    {
        AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames);

        AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames);
    }
}
