/*
 * Contract: expose an Order number and build a PackageInfo for a backend environment.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    public interface IPackageInfoCreator
    {
        int Order { get; }

        PackageInfo Create(BackendEnvironment environment);
    }
}
