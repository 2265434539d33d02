/*
 * Antivirus handling choice: install is 0, skip is 1 and auto is 2.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public enum AntivirusInstallBehavior
    {
        Install,
        Skip,
        Auto
    }
}
