/*
 * Single call that passes proxy settings arguments to the service and returns a DefaultResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using Infrastructure.Communication.Interface;

    public interface IInternetProxySettingsService
    {
        DefaultResponse Update(InternetProxySettingsArgs args);
    }
}
