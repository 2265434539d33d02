using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.GameBooster.Core.CommonUtils.FileAuthentication
{
    public static class StartupAssemblyLoadVerifier
    {
        private const string SubjectCn = "CN=Dalrotia Operations GmbH";
        private const string SubjectO = "O=Dalrotia Operations GmbH";

        private static string GetFullAssemblyFileName(string assemblyName)
        {
            var executingAssemblyLocation = Assembly.GetExecutingAssembly().Location;
            return Path.Combine(Path.GetDirectoryName(executingAssemblyLocation) ?? string.Empty, assemblyName);
        }

        private static X509Certificate GetAssemblyCertificate(string fileName)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(fileName);
            }
            catch (CryptographicException)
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
            catch (CryptographicException)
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
            var fileName = GetFullAssemblyFileName(assemblyName);
            var cert = GetAssemblyCertificate(fileName);

            // The file must also carry an intact, trusted signature (WinVerifyTrust) made out to the CN.
            if (cert == null || !IsCertificateChainValid(cert) ||
                !new AuthenticodeVerifier().CheckTrustworthySignature(fileName, new[] { SubjectCn.Substring(3) }).IsSuccessful)
            {
                return false;
            }

            // CN and O must each be a whole field of the subject, not a part of a longer one.
            var fields = cert.Subject.ToLowerInvariant().Split(new[] { ", " }, StringSplitOptions.None);
            return Array.IndexOf(fields, SubjectCn.ToLowerInvariant()) >= 0 &&
                   Array.IndexOf(fields, SubjectO.ToLowerInvariant()) >= 0;
        }
    }
}
