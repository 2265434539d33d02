/*
 * A read-only flag telling whether a precondition holds.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    public interface IEndpointProtectionPrecondition
    {
        bool IsMet { get; }
    }
}
