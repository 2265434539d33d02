/*
 * Declares one method that returns the packages as a PackageInfo array.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public interface IPackagesProvider
    {
        PackageInfo[] GetAllPackages();
    }
}
