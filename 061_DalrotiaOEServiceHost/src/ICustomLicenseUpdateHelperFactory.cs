/*
 * Creates a license update helper for one license update message.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface ICustomLicenseUpdateHelperFactory
    {
        ICustomLicenseUpdateHelper Create(LicenseUpdateMessage licenseUpdateMessage);
    }
}
