/*
 * Installs and uninstalls the migration cleanup service from its executable path.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.MigrationCleanup
{
    public interface IMigrationCleanupWindowsService
    {
        string ExecutablePath { get; }

        bool Install();

        void Uninstall();
    }
}
