namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Sends manifest data to platform.
    /// </summary>
    public interface IManifestUpdateSender
    {
        /// <summary>
        /// Sends a manifest update to the backend, should not be called more
        /// than in once an hour
        /// </summary>
        void SendManifestUpdate(bool sendEmptyManifestChecksum, string source);
    }
}
