/*
 * Disk optimizer contract: list profiles, set and read the active one, and read the activation
 * status and system state; the client also opens a shortcut.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IDiskOptimizerServiceBase
    {
        DiskOptimizerGetProfilesResponse GetProfiles();

        DefaultResponse SetActiveProfile(DiskOptimizerSetProfileArgs args);

        DiskOptimizerGetActiveProfileResponse GetActiveProfile();

        DefaultResponse GetActivationStatus();

        DiskOptimizerGetProfileStateResponse GetSystemState();
    }

    public interface IDiskOptimizerServiceClient : IDiskOptimizerServiceBase
    {
        DefaultResponse OpenShortcut(DiskOptimizerOpenShortcutArgs args);
    }
}
