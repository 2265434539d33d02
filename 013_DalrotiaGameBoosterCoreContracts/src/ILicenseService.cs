/*
 * License operations split by side. Both sides share the base members; the client adds Disconnect,
 * and the host adds a status update and the start of periodic validation.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface ILicenseServiceBase
    {
        LicenseResponse GetLicense();

        DefaultResponse ForcePeriodicalValidation(ForcePeriodicalValidationArgs args);

        LicenseFeatureResponse GetFeature(LicenseFeatureArgs args);

        DefaultResponse OpenConnect(ConnectSectionArgs args);
    }

    public interface ILicenseServiceClient : ILicenseServiceBase
    {
        DefaultResponse Disconnect();
    }

    public interface ILicenseServiceHost : ILicenseServiceBase
    {
        DefaultResponse UpdateAmeStatus();
        DefaultResponse StartPeriodicalValidation();
    }
}
