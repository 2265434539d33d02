/*
 * Package detector that reports not installed unconditionally, never inspecting the system.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    internal sealed class AlwaysNotInstalledPackageDetector : IPackageDetector
    {
        public PackageState Detect()
        {
            return PackageState.NotInstalled();
        }
    }
}
