/*
 * Two yes/no checks: whether it is installed now, and whether installation succeeded during a
 * migration.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    public interface IAvirastDetector
    {
        bool IsInstalled();
        bool WasSuccessfullyInstalledDuringMigration();
    }
}
