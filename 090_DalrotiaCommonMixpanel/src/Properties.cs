using System.Runtime.CompilerServices;

// The VPN client builds the tracker with the availability-monitor constructor.
[assembly: InternalsVisibleTo("Dalrotia.VPN.Core.Win")]
[assembly: InternalsVisibleTo("Dalrotia.Misc.Tests")]
