namespace Dalrotia.OE.AvConnector
{
    /// <summary>
    /// Provides antivirus installation folder.
    /// </summary>
    public interface IAvInstallLocationProvider
    {
        /// <summary>
        /// Gets antivirus installation folder.
        /// </summary>
        string GetInstallLocation();
    }
}
