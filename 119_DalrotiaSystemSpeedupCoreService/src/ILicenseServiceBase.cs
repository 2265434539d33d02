/*
 * License contract: read the license and a feature, open a connect section, activate a license,
 * and raise a validated event; the host adds Init, an Ame status update and license validation.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ILicenseServiceBase
    {
        LicenseResponse GetLicense();

        LicenseFeatureResponse GetFeature(LicenseFeatureArgs args);

        DefaultResponse OpenConnect(ConnectSectionArgs args);

        DefaultResponse ActivateLicense(LicenseActivateArgs args);

        event LicenseValidatedEventHandler LicenseValidated;
    }

    public interface ILicenseServiceHost : ILicenseServiceBase
    {
        DefaultResponse Init();

        DefaultResponse UpdateAmeStatus();

        DefaultResponse ValidateLicense(ValidateLicenseArgs args);
    }
}
