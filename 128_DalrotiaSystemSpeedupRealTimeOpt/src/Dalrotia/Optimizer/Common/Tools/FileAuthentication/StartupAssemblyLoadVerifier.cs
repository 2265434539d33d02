using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>
    /// Accepts an assembly only if its Authenticode signature is intact, its chain builds for code
    /// signing, and its subject names the expected company.
    /// </summary>
    public static class StartupAssemblyLoadVerifier
    {
        private const string SubjectCn = "CN=Dalrotia Operations GmbH";
        private const string SubjectO = "O=Dalrotia Operations GmbH";

        /// <summary>
        /// An assembly name is resolved against this module's directory, not the current working
        /// directory.
        /// </summary>
        private static string GetFullAssemblyFileName(string assemblyName)
        {
            string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            return Path.Combine(assemblyDirectory, assemblyName);
        }

        /// <summary>
        /// Returns null for unsigned files, because that case also raises CryptographicException.
        /// </summary>
        private static X509Certificate GetAssemblyCertificate(string fileName)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(fileName);
            }
            catch (CryptographicException)
            {
                // this exception is also thrown in case of the assembly is not signed
                // return nothing because of this
                return null;
            }
        }

        private static bool IsCertificateChainValid(X509Certificate certificate)
        {
            using (var certificate2 = new X509Certificate2(certificate))
            using (var chain = new X509Chain())
            {
                // Revocation is checked online, but an unknown revocation status and expired
                // certificates are tolerated by the flags below.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.VerificationFlags =
                    X509VerificationFlags.IgnoreNotTimeValid |
                    X509VerificationFlags.IgnoreEndRevocationUnknown |
                    X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
                    X509VerificationFlags.IgnoreRootRevocationUnknown;
                // code signing
                chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));
                // Build returns false when the chain fails under this policy, including a missing
                // code-signing usage.
                return chain.Build(certificate2);
            }
        }

        public static bool VerifyCommonTools()
        {
            return VerifyAssembly(@"Dalrotia.Optimizer.Common.Tools.dll");
        }

        public static bool VerifyAssembly(string assemblyName)
        {
            var certificate = GetAssemblyCertificate(GetFullAssemblyFileName(assemblyName));
            if (certificate == null)
            {
                return false;
            }

            if (!IsCertificateChainValid(certificate))
            {
                return false;
            }

            // The file must not have been changed since signing, and its signature must be trusted.
            if (!VerifySignature.CheckFileNotModified(GetFullAssemblyFileName(assemblyName)))
            {
                return false;
            }

      // Both the CN and the O parts must be whole fields of the subject; the comparison ignores case.
      var fields = certificate.Subject.ToLowerInvariant().Split(new[] { ", " }, StringSplitOptions.None);
      return
        Array.IndexOf(fields, SubjectCn.ToLowerInvariant()) >= 0 &&
        Array.IndexOf(fields, SubjectO.ToLowerInvariant()) >= 0;
        }
    }
}
