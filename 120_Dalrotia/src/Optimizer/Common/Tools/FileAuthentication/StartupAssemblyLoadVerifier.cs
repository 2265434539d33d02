using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>
    /// Loader verifier for Main assembly, for the assembly referenced here and those referenced in the App.config
    /// <remarks>
    /// The verifier is specific for the Dalrotia assemblies.
    /// Although made generic, for support compatibility reasons, it hasn't evolved to support all the cases and arguments,
    /// in order to keep the API backwards compatible.
    /// </remarks>
    /// </summary>
    public static class StartupAssemblyLoadVerifier
    {
        /// <summary>
        /// The common name which has to be in the subject name of the expected certificate.
        /// </summary>
        private const string SubjectCn = @"CN=Dalrotia Operations GmbH";
        /// <summary>
        /// The organization which has to be in the subject name of the expected certificate.
        /// </summary>
        private const string SubjectO = @"O=Dalrotia Operations GmbH";


        /// <summary>
        /// Returns the full path for the specified assembly name, in the application's base directory
        /// </summary>
        private static string GetFullAssemblyFileName(string assemblyName)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
                assemblyName);
        }

        /// <summary>
        /// Retrieves a digital certificate from a signed file.
        /// </summary>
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
        /// Checks that the signing certificate chains up to a trusted root and is valid for code signing.
        /// </summary>
        private static bool IsCertificateChainValid(X509Certificate cert)
        {
            try
            {
                using (var cert2 = new X509Certificate2(cert))
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid |
                                                          X509VerificationFlags.IgnoreEndRevocationUnknown |
                                                          X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown;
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
        /// Verify Common Tools assembly load
        /// </summary>
        public static bool VerifyCommonTools()
        {
            return VerifyAssembly("Dalrotia.Optimizer.Common.Tools.dll");
        }

        /// <summary>
        /// Verify assembly load based on signing certificates
        /// </summary>
        public static bool VerifyAssembly(string assemblyName)
        {
            var cert = GetAssemblyCertificate(GetFullAssemblyFileName(assemblyName));
            if (cert == null) return false;
            if (!IsCertificateChainValid(cert)) return false;


            return cert.Subject.ToLowerInvariant().Contains(SubjectCn.ToLowerInvariant()) &&
                   cert.Subject.ToLowerInvariant().Contains(SubjectO.ToLowerInvariant());
        }

    }
}
