/*
 * Reports supported browsers through a callback and checks whether a browser, given by name, is
 * selected.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IPrivacyBrowserInfoBackend
    {
        int GetSupported(SpeedupInterface.IPrivacyBrowserInfoGetCallback callback);

        bool IsSelected(string browserName);
    }
}
