/*
 * Bit flags for IPv4 and IPv6; IPvBoth is both bits combined (1|2=3).
 */
using System;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Address families
    /// </summary>
    [Flags]
    internal enum AddressFamilyFlags : uint
    {
        IPv4 = 1u,
        IPv6 = 2u,
        IPvBoth = 3u
    }
}
