/*
 * Describes one path by label, whether it is accessible, and the error text.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.Helpers
{
    public interface IAccessInfo
    {
        string PathLabel { get; }
        bool IsAccessible { get; }
        string AccessError { get; }
    }
}
