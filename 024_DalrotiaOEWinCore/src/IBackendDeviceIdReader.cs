namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Reads the device id from the Backend Assistant
    /// </summary>
    public interface IBackendDeviceIdReader
    {
        /// <summary>
        /// Reads the device id
        /// </summary>
        /// <returns>Returns the device id</returns>
        string ReadDeviceId();
    }
}
