/*
 * Outcome of checking bundled products: none configured, no logged-in user, or bundles present.
 */
namespace Dalrotia.OE.ServiceHost
{
    public enum BundledProductsResult
    {
        NoBundles,
        NoLoggedInUser,
        BundlesFound
    }
}
