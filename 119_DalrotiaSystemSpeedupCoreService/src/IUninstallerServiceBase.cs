/*
 * Uninstaller contract: query and read the application list, and remove an item's registry entry.
 * Only the client can uninstall applications and cancel uninstallation, and it gets events when
 * the list query finishes and when uninstallation progress changes.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IUninstallerServiceBase
    {
        ApplicationsQueryResponse QueryApplicationsList(ApplicationQueryArgs args);

        ApplicationsListResponse GetApplicationsList();

        DefaultResponse RemoveRegistryEntryOfItem(UninstallerRemoveRegistryItemArgs args);
    }

    public interface IUninstallerServiceClient : IUninstallerServiceBase
    {
        event OnGetApplicationsListFinished OnFinishedQueryApplications;

        event OnUninstallationProgressChanged UninstallationProgressChanged;

        DefaultResponse UninstallApplications(UninstallerUninstallListArgs args);

        DefaultResponse CancelUninstallation();
    }
}
