/*
 * Resolves a remote host's hardware address by sending an ARP request through the Windows IP
 * helper library. GetMacAddress turns both IPv4 strings into integers and passes them with a
 * six-byte buffer to the native SendARP. It formats the buffer only when that call returns zero,
 * and otherwise returns null.
 */
using System;
using System.Net;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// IMacAddressResolver implementation
    /// </summary>
    [Export(typeof(IMacAddressResolver))]
    public class MacAddressResolver : IMacAddressResolver
    {
        /// <summary>
        /// Resolve a mac address from an ip address.
        /// </summary>
        public string GetMacAddress(string localIp, string remoteIp)
        {
            var pMacAddr = new byte[6];
            int phyAddrLen = pMacAddr.Length;

            var intAddrLocal = BitConverter.ToUInt32(IPAddress.Parse(localIp).GetAddressBytes(), 0);
            var intAddrRemote = BitConverter.ToUInt32(IPAddress.Parse(remoteIp).GetAddressBytes(), 0);
            var macRes = NativeMethods.SendARP(intAddrRemote, intAddrLocal, pMacAddr, ref phyAddrLen);

            // The result is twelve hex digits with no separators, such as 001A2B3C4D5E.
            return macRes == 0 ? System.Net.NetworkInformation.PhysicalAddress.Parse(BitConverter.ToString(pMacAddr, 0, 6))?.ToString() : null;
        }

        internal static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("iphlpapi.dll", EntryPoint = "SendARP", ExactSpelling = true)]
            public static extern int SendARP(uint destIp, uint srcIp, [System.Runtime.InteropServices.Out] byte[] pMacAddr, ref int phyAddrLen);
        }
    }
}
