namespace Dalrotia.Optimizer.Core.Host.Interfaces
{
    /// <summary>
    /// License tiers of the product.
    /// </summary>
    public enum LicenseStoreBackendProduct
    {
        Free,
        Pro,
        // Added: members the code uses.
        Optimizer
    }
}
