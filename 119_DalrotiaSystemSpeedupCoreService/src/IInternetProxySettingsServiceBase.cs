/*
 * Declares one operation that applies internet proxy settings from its arguments.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IInternetProxySettingsServiceBase
    {
        DefaultResponse Update(InternetProxySettingsArgs args);
    }
}
