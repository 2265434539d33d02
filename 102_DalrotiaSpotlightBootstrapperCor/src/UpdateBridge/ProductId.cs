namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge
{
    /// <summary>
    /// Integer product ids for Spotlight and the bootstrapper, defined as compile-time constants.
    /// </summary>
    public static class ProductId
    {
        public const int Spotlight = 2239;

        public const int Bootstrapper = 2241;
    }
}
