/*
 * Exposes the identifier of a single package as a read-only string.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public interface ISingleRepairPackage
    {
        string PackageId { get; }
    }
}
