/*
 * Picks the license update helper for a message by its service identifier. "antivirus" gets the
 * AV-specific helper. Any other value, including null, gets the default helper, which adds nothing
 * to the base class's checks and command line.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof (ICustomLicenseUpdateHelperFactory))]
    public class CustomLicenseUpdateHelperFactory : ICustomLicenseUpdateHelperFactory
    {
        public ICustomLicenseUpdateHelper Create(LicenseUpdateMessage licenseUpdateMessage)
        {
            var serviceId = licenseUpdateMessage.ServiceIdentifier;
            // Matching is exact and case-sensitive, so "Antivirus" falls through to the default
            // helper.
            switch (serviceId)
            {
                case "antivirus":
                    return new AvCustomLicenseUpdateHelper(licenseUpdateMessage);
            }
            return new DefaultCustomLicenseUpdateHelper(licenseUpdateMessage);
        }
    }

    public class DefaultCustomLicenseUpdateHelper : BaseCustomLicenseUpdateHelper
    {
        public DefaultCustomLicenseUpdateHelper(LicenseUpdateMessage licenseUpdateMessage) : base(licenseUpdateMessage)
        {
        }
    }
}
