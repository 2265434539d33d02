/*
 * Declares the relative routes of the version 2 backend API as string constants. Each one starts
 * with "/v2/" and has no host or trailing slash, so a caller must join it to a base address
 * itself.
 */
namespace Dalrotia.OE.WinCore.Interface.Acp.Paths.Backend.V2
{
    /// <summary>
    /// These are const fields, so each value is compiled into the assemblies that use it; changing
    /// one takes effect there only after those assemblies are rebuilt.
    /// </summary>
    public static class Paths
    {
        public const string DeviceLicenses = "/v2/device-licenses";
        public const string Devices = "/v2/devices";
        public const string MyDevice = "/v2/my-device";
        public const string Apps = "/v2/apps";
        public const string DeviceEvents = "/v2/device-events";
        public const string Ipms = "/v2/ipms";
        public const string AppInstances = "/v2/app-instances";
        public const string Licenses = "/v2/licenses";
        public const string OAuth = "/v2/oauth";
        public const string Users = "/v2/users";
        public const string Me = "/v2/me";
        public const string Ping = "/v2/ping";
        public const string PaymentUrls = "/v2/payment-urls";
        public const string DashboardUrls = "/v2/dashboard-urls";
        public const string AfterInstallUrls = "/v2/afterinstall-urls";
        public const string Counters = "/v2/counters";
        public const string Resources = "/v2/resources";
        public const string AbTest = "/v2/ab-tests";
    }
}
