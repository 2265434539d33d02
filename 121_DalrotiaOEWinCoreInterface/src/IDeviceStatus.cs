namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// device status
    /// </summary>
    public interface IDeviceStatus
    {
        /// <summary>
        /// Checksum of payload data
        /// </summary>
        string CheckSum { get; }
    }
}
