/*
 * Stores the secure browser InstallBehavior, which can be set, read and cleared.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser
{
    public interface IInstallDecision
    {
        void Set(InstallBehavior installBehavior);

        InstallBehavior Get();

        void Clear();
    }
}
