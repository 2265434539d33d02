using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.GameBooster.Core.CommonUtils.FileAuthentication
{
    /// <summary>
    /// Checks a file's Authenticode certificate subject before the file is loaded.
    /// </summary>
    public static class StartupAssemblyLoadVerifier
    {
        private const string SubjectCn = "CN=Dalrotia Operations GmbH";
        private const string SubjectO = "O=Dalrotia Operations GmbH";

        private static string GetFullAssemblyFileName(string assemblyName)
        {
            return System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
                assemblyName);
        }

        private static X509Certificate GetAssemblyCertificate(string fileName)
        {
            try
            {
                // Throws CryptographicException for unsigned files, mapped to null so the check
                // fails instead of crashing.
                return X509Certificate.CreateFromSignedFile(fileName);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the signing certificate's chain up to a trusted root; an expired signing
        /// certificate (a timestamped signature) or an unknown revocation state does not fail it.
        /// </summary>
        private static bool IsCertificateChainValid(X509Certificate certificate)
        {
            try
            {
                using (var cert2 = new X509Certificate2(certificate))
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid |
                                                          X509VerificationFlags.IgnoreEndRevocationUnknown |
                                                          X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown;
                    return chain.Build(cert2);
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

        /// <summary>
        /// The file's signature must be intact and trusted, and CN and O must each be a whole field
        /// of the subject, compared case-insensitively; an unsigned or missing file returns false.
        /// </summary>
        public static bool VerifyAssembly(string assemblyName)
        {
            var certificate = GetAssemblyCertificate(GetFullAssemblyFileName(assemblyName));
            if (certificate == null || !IsCertificateChainValid(certificate) ||
                !new AuthenticodeVerifier().CheckTrustworthySignature(GetFullAssemblyFileName(assemblyName), new[] { SubjectCn.Substring(3) }).IsSuccessful)
                return false;

            var fields = certificate.Subject.ToLowerInvariant().Split(new[] { ", " }, StringSplitOptions.None);
            return
                Array.IndexOf(fields, SubjectCn.ToLowerInvariant()) >= 0 &&
                Array.IndexOf(fields, SubjectO.ToLowerInvariant()) >= 0;
        }
    }
}
