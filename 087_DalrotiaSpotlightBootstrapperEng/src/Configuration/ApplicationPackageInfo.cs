/*
 * Mutable settings for an installable application package. They add download, install, uninstall,
 * update and uninstaller-registration settings to the common PackageInfo fields, plus two flags
 * that the engine reads when it processes the package.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class ApplicationPackageInfo : PackageInfo
    {
        public DownloadInfo DownloadInfo { get; set; }
        public InstallInfo InstallInfo { get; set; }
        public UninstallInfo UninstallInfo { get; set; }
        public UpdateInfo UpdateInfo { get; set; }
        public UninstallerRegistrationInfo UninstallerRegistrationInfo { get; set; }
        public bool IsSystemComponent { get; set; }
        public bool HasGlobalUninstaller { get; set; }
    }
}
