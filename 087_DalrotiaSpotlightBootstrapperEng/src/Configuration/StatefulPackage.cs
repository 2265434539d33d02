/*
 * Value type that pairs a package's settings with the state detected for it, so both travel
 * together.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public struct StatefulPackage
    {
        public StatefulPackage(
            PackageInfo package,
            PackageState state)
        {
            Package = package;
            State = state;
        }

        public PackageInfo Package { get; }
        public PackageState State { get; }
    }
}
