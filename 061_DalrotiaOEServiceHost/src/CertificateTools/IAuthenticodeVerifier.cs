/*
 * Verifies the Authenticode signature of a running process or of a file path against a set of
 * acceptable certificate common names.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Dalrotia.OE.ServiceHost.CertificateTools
{
    internal interface IAuthenticodeVerifier
    {
        AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames);

        AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames);
    }
}
