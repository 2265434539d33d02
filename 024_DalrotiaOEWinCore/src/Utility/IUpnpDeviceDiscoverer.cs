using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Contract for finding UPnP routers on the local network.
    /// </summary>
    public interface IUpnpDeviceDiscoverer
    {
        /// <summary>
        /// Discover UPnP routers
        /// </summary>
        UpnpDeviceInfo ScanUpnpDevices();
    }
}
