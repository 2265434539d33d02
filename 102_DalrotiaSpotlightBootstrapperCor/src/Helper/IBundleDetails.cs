/*
 * Exposes the bundle id and its BundleType.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public interface IBundleDetails
    {
        string BundleId { get; }

        BundleType BundleType { get; }
    }
}
