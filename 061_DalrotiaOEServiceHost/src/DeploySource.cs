namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Where a product's installer comes from.
    /// </summary>
    public enum DeploySource
    {
        /// <summary>
        /// Product is bundled together with OE.
        /// </summary>
        Bundle,

        /// <summary>
        /// Product is deployed from the backend.
        /// </summary>
        Backend
    }

}
