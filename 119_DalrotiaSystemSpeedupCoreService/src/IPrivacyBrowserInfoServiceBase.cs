/*
 * Declares listing the supported browsers and getting information about one browser chosen by the
 * arguments.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IPrivacyBrowserInfoServiceBase
    {
        PrivacyBrowserGetResponse GetSupportedBrowsers();

        PrivacyBrowserGetInfoResponse GetBrowserInfo(PrivacyBrowserGetInfoArgs args);
    }
}
