/*
 * Three behaviors numbered 0 to 2, and the rest are aliases. For example, both
 * InstallSecureBrowserAsDefault and InstallSecureBrowserAndSetToDefault equal
 * InstallAsDefaultBrowser at 1.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser
{
    public enum InstallBehavior
    {
        Install,
        InstallAsDefaultBrowser,
        Skip,
        InstallSecureBrowser = Install,
        InstallSecureBrowserAsDefault = InstallAsDefaultBrowser,
        InstallSecureBrowserAndSetToDefault = InstallAsDefaultBrowser,
        DontInstallSecureBrowser = Skip,
        SkipSecureBrowser = Skip,
    }
}
