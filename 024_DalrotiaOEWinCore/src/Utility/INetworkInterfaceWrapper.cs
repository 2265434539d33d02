using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Gets a wrapper to the static NetworkInterface class since call can throw a NetworkInfomationException
    /// or a win32 exception
    /// </summary>
    public interface INetworkInterfaceWrapper
    {
        /// <summary>
        /// Gets all network interfaces available to be used in a list
        /// </summary>
        /// <returns>The list or null if an exception occured.</returns>
        IEnumerable<NetworkInterface> GetAllNetworkInterfaces();
    }
}
