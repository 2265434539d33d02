using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("Dalrotia.Spotlight.Bootstrapper.Core.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static byte[] AddTrust_External_CA_Root_2000 => (byte[])ResourceManager.GetObject("AddTrust_External_CA_Root_2000", resourceCulture);

        internal static byte[] DigiCert_Assured_ID_Root_CA_2006 => (byte[])ResourceManager.GetObject("DigiCert_Assured_ID_Root_CA_2006", resourceCulture);

        internal static byte[] DigiCert_Global_Root_CA_2006 => (byte[])ResourceManager.GetObject("DigiCert_Global_Root_CA_2006", resourceCulture);

        internal static byte[] DigiCert_Trusted_Root_G4_2013 => (byte[])ResourceManager.GetObject("DigiCert_Trusted_Root_G4_2013", resourceCulture);

        internal static byte[] Entrust_net_Certification_Authority__2048__1999 => (byte[])ResourceManager.GetObject("Entrust_net_Certification_Authority__2048__1999", resourceCulture);

        internal static byte[] GlobalSign_2009 => (byte[])ResourceManager.GetObject("GlobalSign_2009", resourceCulture);

        internal static byte[] GlobalSign_2014 => (byte[])ResourceManager.GetObject("GlobalSign_2014", resourceCulture);

        internal static byte[] Microsoft_Identity_Verification_Root_Certificate_Authority_2020 => (byte[])ResourceManager.GetObject("Microsoft_Identity_Verification_Root_Certificate_Authority_2020", resourceCulture);

        internal static byte[] Microsoft_Root_Certificate_Authority_2001 => (byte[])ResourceManager.GetObject("Microsoft_Root_Certificate_Authority_2001", resourceCulture);

        internal static byte[] Microsoft_Root_Certificate_Authority_2010 => (byte[])ResourceManager.GetObject("Microsoft_Root_Certificate_Authority_2010", resourceCulture);

        internal static byte[] Microsoft_Root_Certificate_Authority_2011 => (byte[])ResourceManager.GetObject("Microsoft_Root_Certificate_Authority_2011", resourceCulture);

        internal static byte[] USERTrust_RSA_Certification_Authority_2010 => (byte[])ResourceManager.GetObject("USERTrust_RSA_Certification_Authority_2010", resourceCulture);

        internal static byte[] VeriSign_Universal_Root_Certification_Authority_2008 => (byte[])ResourceManager.GetObject("VeriSign_Universal_Root_Certification_Authority_2008", resourceCulture);
    }
}
