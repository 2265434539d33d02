/*
 * Reads the license and individual features, opens the connect section, and activates a license.
 * It also raises LicenseValidated, whose handler receives only the sender.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ILicenseServiceBase
    {
        LicenseResponse GetLicense();

        LicenseFeatureResponse GetFeature(LicenseFeatureArgs args);

        DefaultResponse OpenConnect(ConnectSectionArgs args);

        DefaultResponse ActivateLicense(LicenseActivateArgs args);

        event LicenseValidatedEventHandler LicenseValidated;
    }
}
