/*
 * Stores whether the last installation succeeded and tracks a pending reboot, and
 * TrySetRebootPending reports whether that flag could be set.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast
{
    public interface IAvirastInstallationState
    {
        void StoreInstallationResult(bool isSuccessful);

        bool TrySetRebootPending();

        bool IsRebootPending { get; }

        bool IsLastInstallationSuccessful();
    }
}
