/*
 * Decides whether a DLL beside the executing assembly is trusted, in stages that each return false
 * on failure: read its signer certificate, build that certificate's chain, pass
 * VerifySignature.CheckFileNotModified, and match the expected CN and O subject fields.
 */
namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;

    public static class StartupAssemblyLoadVerifier
    {
        private const string SubjectCn = "CN=Dalrotia Publisher Inc";
        private const string SubjectO = "O=Dalrotia Publisher Inc";

        /// <summary>
        /// If the directory can't be found, the empty fallback leaves just the bare name, which
        /// then resolves against the current working directory.
        /// </summary>
        private static string GetFullAssemblyFileName(string assemblyName)
            => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, assemblyName);

        private static X509Certificate GetAssemblyCertificate(string fileName)
        {
            try
            {
                // This only extracts the signer certificate and does not check the file's hash; an
                // unsigned file throws, and null is returned instead.
                return X509Certificate.CreateFromSignedFile(fileName);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return null;
            }
        }

        private static bool IsCertificateChainValid(X509Certificate certificate)
        {
            try
            {
                using (var chain = new X509Chain())
                {
                    // Revocation is not checked and expired certificates still build, so only
                    // whether the chain reaches a trusted root decides the result.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
                    return chain.Build(new X509Certificate2(certificate));
                }
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return false;
            }
        }

        public static bool VerifyCommonTools()
            => VerifyAssembly("Dalrotia.Optimizer.Common.Tools.dll");

        public static bool VerifyAssembly(string assemblyName)
        {
            // The path comes from the executing assembly's folder, not from the working directory.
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

            // Both the CN and O parts must be whole fields of the subject, compared without case.
            var fields = certificate.Subject.ToLowerInvariant().Split(new[] { ", " }, StringSplitOptions.None);
            // Fields are split on exactly ", ", e.g. subject "CN=A, O=A, C=US" becomes ["cn=a",
            // "o=a", "c=us"]; a field such as "cn=a ltd" would not match "cn=a".
            return Array.IndexOf(fields, SubjectCn.ToLowerInvariant()) >= 0
                && Array.IndexOf(fields, SubjectO.ToLowerInvariant()) >= 0;
        }
    }
}
