using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Dalrotia.OE.WinCore.Interface.Utility
{
    /// <summary>
    /// Returns a sequence that may be empty or hold several addresses, so do not assume exactly
    /// one.
    /// </summary>
    public interface IMacAddressProvider
    {
        /// <summary>
        /// Returns a number of macAddresses.
        /// </summary>
        /// <returns>List of mac addresses.</returns>
        IEnumerable<PhysicalAddress> GetMacAddresses();
    }
}
