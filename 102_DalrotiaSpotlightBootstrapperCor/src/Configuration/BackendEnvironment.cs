/*
 * Names the two backend environments that keep download and package lookups apart.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    public enum BackendEnvironment
    {
        Prod,
        Acc,
    }
}
