using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>
    /// A utility class used for assemblies verification (based on its certificate subject) during speedup startup.
    /// </summary>
    public static class StartupAssemblyLoadVerifier
    {
        private const string SubjectCn = "CN=Dalrotia Operations GmbH";
        private const string SubjectO = "O=Dalrotia Operations GmbH";

        //Builds a full assembly fileName used during assembly verification.
        private static string GetFullAssemblyFileName(string assemblyName)
        {
            // A null directory falls back to an empty string, so the name is resolved relative to
            // the current directory.
            var currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            var fileName = Path.Combine(currentDir, assemblyName);
            return fileName;
        }

        // Returns null if the file carries no readable signing certificate.
        private static X509Certificate GetAssemblyCertificate(string fileName)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(fileName);
            }
            catch (CryptographicException)
            {
                // Unsigned or unreadable files yield null, which VerifyAssembly treats as failure.
                return null;
            }
        }

        // Builds the certificate chain up to a trusted root for code signing use.
        private static bool IsCertificateChainValid(X509Certificate certificate)
        {
            using (var certificate2 = new X509Certificate2(certificate))
            using (var chain = new X509Chain())
            {
                // Revocation is checked online. When the revocation status is unknown, the chain
                // is still accepted because of the flags below.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                // Expired or not-yet-valid certificates are still accepted, so older signed builds
                // keep verifying.
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid
                    | X509VerificationFlags.IgnoreEndRevocationUnknown
                    | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown;
                chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));
                return chain.Build(certificate2);
            }
        }

        /// <summary>
        /// Checks that the common tools assembly is signed by a certificate containing the specified CN and O strings.
        /// </summary>
        /// <returns>True if the verification has succeeded, false otherwise.</returns>
        public static bool VerifyCommonTools()
        {
            return VerifyAssembly("Dalrotia.Optimizer.Common.Tools.dll");
        }

        /// <summary>
        /// Checks that an assembly file is signed by a certificate containing the specified CN and O strings.
        /// </summary>
        /// <returns>True if the verification has succeeded, false otherwise.</returns>
        public static bool VerifyAssembly(string assemblyName)
        {
            var cert = GetAssemblyCertificate(GetFullAssemblyFileName(assemblyName));
            if (cert == null)
                return false;

            // The chain check runs before the subject check, so a self-made certificate with
            // matching names fails here.
            if (!IsCertificateChainValid(cert))
                return false;

            // The file must not have been changed since signing, and its signature must be trusted.
            if (!VerifySignature.CheckFileNotModified(GetFullAssemblyFileName(assemblyName)))
                return false;

            // Both the CN and O parts must be whole fields of the subject, compared without case. For
            // example, "CN=Dalrotia Operations GmbH, O=Dalrotia Operations GmbH, C=DE" passes; a longer
            // name containing these strings does not.
            var fields = cert.Subject.ToLowerInvariant().Split(new[] { ", " }, StringSplitOptions.None);
            return Array.IndexOf(fields, SubjectCn.ToLowerInvariant()) >= 0
                && Array.IndexOf(fields, SubjectO.ToLowerInvariant()) >= 0;
        }
    }
}
