namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Describes the bundle that is running, as a stable id and a type.
    /// </summary>
    public interface IBundleDetailsProvider
    {
        /// <summary>
        /// Returns the id of this bundle.
        /// </summary>
        string GetBundleId();

        /// <summary>
        /// Returns the type of this bundle.
        /// </summary>
        BundleType GetBundleType();
    }


}
