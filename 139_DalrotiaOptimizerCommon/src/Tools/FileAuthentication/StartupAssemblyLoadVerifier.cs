/*
 * Checks that a DLL beside the executing assembly carries the expected signature before it is
 * used. VerifyAssembly extracts the file's signing certificate, builds its chain and confirms the
 * file is unmodified through VerifySignature. It then requires exact common-name and organization
 * fields in the certificate subject; any failed step returns false.
 */
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>
    /// Utility class that verifies assemblies before they are actually loaded at run-time.
    /// </summary>
    public static class StartupAssemblyLoadVerifier
    {
        private const string SubjectCn = "CN=Dalrotia Operations GmbH";
        private const string SubjectO = "O=Dalrotia Operations GmbH";

        private static string GetFullAssemblyFileName(string assemblyName)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
                assemblyName);
        }

        /// <summary>
        /// An unsigned file makes CreateFromSignedFile throw, which becomes null so that
        /// VerifyAssembly fails early.
        /// </summary>
        private static X509Certificate GetAssemblyCertificate(string fileName)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(fileName);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // file is not digitally signed
                return null;
            }
        }

        /// <summary>
        /// Revocation is checked online, but an expired certificate or an unknown revocation status
        /// does not fail the chain; a cryptographic error returns false.
        /// </summary>
        private static bool HasValidChain(X509Certificate certificate)
        {
            try
            {
                using (var certificate2 = new X509Certificate2(certificate))
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid |
                                                          X509VerificationFlags.IgnoreEndRevocationUnknown |
                                                          X509VerificationFlags.IgnoreCtlSignerRevocationUnknown |
                                                          X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown;
                    return chain.Build(certificate2);
                }
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return false;
            }
        }

        public static bool VerifyCommonTools()
        {
            return VerifyAssembly("Dalrotia.Optimizer.Common.Tools.dll");
        }

        public static bool VerifyAssembly(string assemblyName)
        {
            var certificate = GetAssemblyCertificate(GetFullAssemblyFileName(assemblyName));

            // The checks short-circuit, so the chain and file checks run only on a signed file.
            if (certificate == null || !HasValidChain(certificate) ||
                !VerifySignature.CheckFileNotModified(GetFullAssemblyFileName(assemblyName)))
            {
                return false;
            }

            // Both the CN and O parts must be whole fields of the subject; case is ignored.
            var fields = certificate.Subject.ToLowerInvariant().Split(new[] { ", " }, System.StringSplitOptions.None);
            // For example, a subject of CN=A, O=B, C=DE splits into cn=a, o=b and c=de. Each
            // expected field must equal one entry exactly, so a longer value such as CN=A Ltd does
            // not match.
            return System.Array.IndexOf(fields, SubjectCn.ToLowerInvariant()) >= 0 &&
                   System.Array.IndexOf(fields, SubjectO.ToLowerInvariant()) >= 0;
        }
    }
}
