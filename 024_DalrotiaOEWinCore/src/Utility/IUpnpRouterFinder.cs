using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// A interface providing wrapper for finding router available on the network and getting is global ip
    /// address.
    /// </summary>
    public interface IUpnpRouterFinder
    {
        /// <summary>
        /// Method to find a uPnP router and return the extenal IP address
        /// </summary>
        /// <returns>A .Net represenatation of the upnp device found on the device.</returns>
        UpnpDeviceInfo FindRouter();
    }
}
