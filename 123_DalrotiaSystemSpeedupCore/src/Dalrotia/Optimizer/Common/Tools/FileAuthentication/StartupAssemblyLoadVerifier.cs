using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>
    /// Curtained class for verifying our assemblies with Authenticode
    /// </summary>
    public static class StartupAssemblyLoadVerifier
    {
        #region Const

        private const string SubjectCn = "CN=Dalrotia Operations GmbH";
        private const string SubjectO = "O=Dalrotia Operations GmbH";

        #endregion

        #region Dependencies between files

        private static string GetFullAssemblyFileName(string assemblyName)
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
                assemblyName);
        }

        /// <summary>
        /// Get file certificate
        /// </summary>
        /// <param name="fileName">Path to file</param>
        /// <returns>Certificate object</returns>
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

        #endregion

        #region Verification per assembly

        /// <summary>
        /// Just wrapper function
        /// </summary>
        /// <returns>verification status</returns>
        public static bool VerifyCommonTools() => VerifyAssembly("Dalrotia.Optimizer.Common.Tools.dll");

        /// <summary>
        /// Verify digital signature and certificate of assembly
        /// </summary>
        /// <param name="assemblyName">Name of the assembly</param>
        /// <returns>Verification status</returns>
        public static bool VerifyAssembly(string assemblyName)
        {
            X509Certificate cert = GetAssemblyCertificate(GetFullAssemblyFileName(assemblyName));

            if (cert == null || !IsCertificateChainValid(cert) ||
                !VerifySignature.CheckFileNotModified(GetFullAssemblyFileName(assemblyName)))
            {
                return false;
            }

            string[] subject = cert.Subject.ToLowerInvariant().Split(new[] { ", " }, StringSplitOptions.None);

            return subject.Contains(SubjectCn.ToLowerInvariant()) &&
                   subject.Contains(SubjectO.ToLowerInvariant());
        }
        #endregion
    }
}
