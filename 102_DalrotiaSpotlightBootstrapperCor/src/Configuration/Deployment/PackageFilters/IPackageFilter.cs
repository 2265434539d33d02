/*
 * Bound to one package id, decides for a given PackageInfo whether it should be skipped.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    public interface IPackageFilter
    {
        string PackageId { get; }
        bool ShouldSkip( PackageInfo packageInfo );
    }
}
