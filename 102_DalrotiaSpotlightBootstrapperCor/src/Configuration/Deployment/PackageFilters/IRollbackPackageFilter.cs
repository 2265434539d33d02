/*
 * Bound to one package id, decides for a given PackageInfo whether its rollback should be skipped.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    public interface IRollbackPackageFilter
    {
        string PackageId { get; }
        bool ShouldSkipRollback( PackageInfo packageInfo );
    }
}
