/*
 * License contract covering reading the license, activation and update, feature queries,
 * activation error details and periodic validation. Activate and the argument-less Update share
 * LicenseActivateResponse, so both report ReturnValue, LastError and LastReferer.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion

    #region LicenseService Interface.

    public interface ILicenseService
    {
        DefaultResponse Disconnect();

        LicenseResponse GetLicense();

        LicenseActivateResponse Activate(LicenseActivateArgs args);

        LicenseActivateResponse Update();

        LicenseFeatureResponse GetFeature(LicenseFeatureArgs args);

        DefaultResponse ShowBuyUrl();

        DefaultResponse UpdateAmeStatus();

        GetActivationErrorDetailsResponse GetActivationErrorDetails();

        DefaultResponse StartPeriodicalValidation();
    }
    #endregion
}
