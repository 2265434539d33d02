/*
 * Holds certificate data for the creators that derive from it: a version label and one static
 * array of root certificates built from embedded resources. Derived creators such as the antivirus
 * one assign that array to InstallInfo.RequiredCertificates.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Properties;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators {
    /// <summary>
    /// Base for creators that install Dalrotia-signed setups; holds the root certificates such
    /// setups need present before they run.
    /// </summary>
    public abstract class DalrotiaPackageInfoCreator {
        /// <summary>
        /// A version label available to derived classes. Nothing in this class reads it.
        /// </summary>
        protected const string CertificatesVersion = "V4";

        /// <summary>
        /// The array is built once per application domain, and every caller gets the same array
        /// instance, so all packages using it share the same objects; altering an element would
        /// change it for all of them. Of the 13 entries, three target StoreName.AuthRoot, the store
        /// for third-party certificate authorities, and ten target StoreName.Root. Each
        /// X509Certificate2 is parsed from resource bytes, so a resource that fails to parse makes
        /// the static initializer throw, which surfaces as a TypeInitializationException on first
        /// access.
        /// </summary>
        protected static CertificateInfo[] RequiredDalrotiaCertificates { get; } = {
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.AddTrust_External_CA_Root_2000), System.Security.Cryptography.X509Certificates.StoreName.AuthRoot),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.DigiCert_Assured_ID_Root_CA_2006), System.Security.Cryptography.X509Certificates.StoreName.Root),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.DigiCert_Global_Root_CA_2006), System.Security.Cryptography.X509Certificates.StoreName.Root),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.DigiCert_Trusted_Root_G4_2013), System.Security.Cryptography.X509Certificates.StoreName.Root),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.Entrust_net_Certification_Authority__2048__1999), System.Security.Cryptography.X509Certificates.StoreName.AuthRoot),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.GlobalSign_2009), System.Security.Cryptography.X509Certificates.StoreName.Root),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.GlobalSign_2014), System.Security.Cryptography.X509Certificates.StoreName.Root),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.Microsoft_Identity_Verification_Root_Certificate_Authority_2020), System.Security.Cryptography.X509Certificates.StoreName.Root),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.Microsoft_Root_Certificate_Authority_2001), System.Security.Cryptography.X509Certificates.StoreName.Root),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.Microsoft_Root_Certificate_Authority_2010), System.Security.Cryptography.X509Certificates.StoreName.Root),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.Microsoft_Root_Certificate_Authority_2011), System.Security.Cryptography.X509Certificates.StoreName.Root),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.USERTrust_RSA_Certification_Authority_2010), System.Security.Cryptography.X509Certificates.StoreName.AuthRoot),
            new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.VeriSign_Universal_Root_Certification_Authority_2008), System.Security.Cryptography.X509Certificates.StoreName.Root)
        };
    }
}
