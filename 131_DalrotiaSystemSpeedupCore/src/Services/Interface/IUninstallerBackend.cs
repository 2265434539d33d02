/*
 * Lists installed applications of a type for a user security id, runs an uninstall string, removes
 * a Windows Store app by package full name, and checks whether an item's uninstaller exists.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IUninstallerBackend
    {
        List<ApplicationItem> GetApplicationItems(ApplicationType applicationType, string userSecurityId);
        int RunUninstaller(string uninstallString);
        bool UninstallWindowsStoreApp(string packageFullName);
        bool UninstallerOfItemExists(ApplicationItem item);
    }
}
