/*
 * Pairs an application package with its PackageState; both are set once in the constructor,
 * exposed read-only and stored without null checks.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation
{
    public class StatefulApplicationPackage
    {
        public StatefulApplicationPackage(ApplicationPackageInfo package, PackageState state)
        {
            Package = package;
            State = state;
        }

        public ApplicationPackageInfo Package { get; }

        public PackageState State { get; }
    }
}
