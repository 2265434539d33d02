/*
 * License contract: clients read the license and features and open connect sections; the host adds
 * init, status update and validation.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    /// 
    /// Licensing interface for host and client service.
    /// 
    public interface ILicenseServiceBase
    {
        LicenseResponse GetLicense();
        LicenseFeatureResponse GetFeature(LicenseFeatureArgs args);
        DefaultResponse OpenConnect(ConnectSectionArgs args);

        /// <summary>
        /// Declared on the base, so both host and client expose LicenseValidated.
        /// </summary>
        event LicenseValidatedEventHandler LicenseValidated;
    }

    public interface ILicenseServiceHost : ILicenseServiceBase
    {
        DefaultResponse Init();
        DefaultResponse UpdateAmeStatus();
        DefaultResponse ValidateLicense(ValidateLicenseArgs args);
    }
}
