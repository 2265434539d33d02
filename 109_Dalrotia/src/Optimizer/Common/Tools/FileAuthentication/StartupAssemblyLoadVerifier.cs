/*
 * Decides whether a named assembly in the executing assembly's folder may be trusted at startup.
 * VerifyAssembly builds the file's full path, reads the Authenticode certificate embedded in the
 * file, and builds a chain for it. It then asks VerifySignature whether the file is unmodified,
 * and last matches the certificate subject against two fixed name fields. The two cryptographic
 * steps turn their exceptions into a failed result, so a bad file yields false rather than a throw
 * from those steps.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    public static class StartupAssemblyLoadVerifier
    {
        /// <summary>
        /// Resolves the name against the executing assembly's folder; if no folder comes back, the
        /// empty base leaves the name unchanged.
        /// </summary>
        private static string GetFullAssemblyFileName(string assemblyName)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
                assemblyName);
        }

        /// <summary>
        /// Subject fields that VerifyAssembly compares, ignoring case, against the comma-separated
        /// parts of the certificate subject.
        /// </summary>
        private const string SubjectCn = "CN=Dalrotia Operations GmbH";
        private const string SubjectO = "O=Dalrotia Operations GmbH";

        /// <summary>
        /// Returns null for an unsigned file or an unreadable signature, so the caller treats it as
        /// a failed check instead of handling an exception.
        /// </summary>
        private static X509Certificate GetAssemblyCertificate(string fileName)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(fileName);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Revocation is checked offline only, and expired certificates and unknown revocation
        /// status are tolerated, so Build mostly fails on an untrusted root, a broken chain or a
        /// missing usage.
        /// </summary>
        private static bool IsCertificateChainValid(X509Certificate certificate)
        {
            try
            {
                using (var cert2 = new X509Certificate2(certificate))
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid |
                                                          X509VerificationFlags.IgnoreCtlNotTimeValid |
                                                          X509VerificationFlags.IgnoreEndRevocationUnknown |
                                                          X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown |
                                                          X509VerificationFlags.IgnoreCtlSignerRevocationUnknown |
                                                          X509VerificationFlags.IgnoreRootRevocationUnknown;
                    // Requires the chain to be valid for the application policy with this OID; a
                    // certificate without it fails the build.
                    chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));
                    return chain.Build(cert2);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Program's static constructor calls this and exits the process when it returns false.
        /// </summary>
        public static bool VerifyCommonTools()
        {
            return VerifyAssembly("Dalrotia.Optimizer.Common.Tools.dll");
        }

        /// <summary>
        /// All three checks must pass before the subject is looked at; the path is built again for
        /// the modification check from the same name, so both checks see the same file.
        /// </summary>
        public static bool VerifyAssembly(string assemblyName)
        {
            var cert = GetAssemblyCertificate(GetFullAssemblyFileName(assemblyName));
            if (cert == null || !IsCertificateChainValid(cert) ||
                !VerifySignature.CheckFileNotModified(GetFullAssemblyFileName(assemblyName)))
            {
                return false;
            }
            // Both the CN and the O part must be whole fields of the subject, in any letter case.
            var fields = cert.Subject.ToLowerInvariant().Split(new[] { ", " }, StringSplitOptions.None);
            // Example: the subject "CN=X, O=X, C=DE" splits into three lower-case fields. Each
            // constant must equal one whole field, so extra text in a field, or a separator other
            // than comma-space, fails the match.
            return Array.IndexOf(fields, SubjectCn.ToLowerInvariant()) >= 0 &&
                   Array.IndexOf(fields, SubjectO.ToLowerInvariant()) >= 0;
        }
    }
}
