/*
 * Migrates the software updater settings, with CanExecute as a bool check next to Run.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.SoftwareUpdater
{
    internal interface ISoftwareUpdaterSettingsMigration
    {
        bool CanExecute();

        void Run();
    }
}
