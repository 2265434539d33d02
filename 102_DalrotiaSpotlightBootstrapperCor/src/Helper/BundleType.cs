/*
 * Bundle kinds 0 to 3, where SystemSpeedUp and VPN are aliases of Speedup and Vpn.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public enum BundleType
    {
        Default,
        SoftwareUpdater,
        Speedup,
        Vpn,
        SystemSpeedUp = Speedup,
        VPN = Vpn
    }
}
