/*
 * Supplies package info creators that derive from this class with a fixed list of root certificate
 * authorities and a version tag for that list. The certificates are built from the embedded
 * Resources entries, and each is paired with the Windows certificate store it belongs in:
 * AuthRoot, the third-party root authority store, for three of them, and Root, the trusted root
 * authority store, for the other ten. Nothing here installs or checks the certificates; subclasses
 * decide how to use them.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Properties;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    /// <summary>
    /// Abstract with no abstract members, so its only role is to share these protected values with
    /// the creators that derive from it.
    /// </summary>
    public abstract class DalrotiaPackageInfoCreator
    {
        /// <summary>
        /// Because this is a const, its value is copied into the compiled code of any derived class
        /// that reads it rather than looked up at run time.
        /// </summary>
        protected const string CertificatesVersion = "V4";

        /// <summary>
        /// Static and getter-only: the array is created once, when the type's statics are
        /// initialized, and every caller gets that same instance. If any resource cannot be turned
        /// into an X509Certificate2, the exception comes out as a TypeInitializationException on
        /// first use of the class's statics, not at the call that reads this property.
        /// </summary>
        protected static CertificateInfo[] RequiredDalrotiaCertificates { get; } = new[]
        {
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
