/*
 * Builds one PackageInfo from a backend environment and a run mode, so the result can vary with
 * both.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    public interface IPackageInfoCreator
    {
        PackageInfo Create( BackendEnvironment environment, RunMode runMode );
    }
}
