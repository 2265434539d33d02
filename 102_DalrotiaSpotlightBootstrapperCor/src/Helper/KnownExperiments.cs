/*
 * The experiments that HasExperiment can be asked about, numbered 0 to 2.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public enum KnownExperiments
    {
        SafeSearch,
        Launcher2Spotlight,
        SecureBrowser
    }
}
