namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Specifies source types of a software package, that represent where the data for the installation is coming from.
    /// </summary>
    public enum DeploySource
    {
        /// <summary>
        /// Specifies that the source is the bundle itself.
        /// </summary>
        Bundle = 0,
        /// <summary>
        /// Specifies that the source is the backend.
        /// This means that the web loader has to be downloaded.
        /// </summary>
        Backend = 1
    }
}
