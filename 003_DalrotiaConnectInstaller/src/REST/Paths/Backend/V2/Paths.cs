/*
 * Relative backend endpoint paths, each beginning with /v2/ and having no trailing slash. Being
 * const strings, they are compiled into each caller, so changing one needs the code that uses it
 * to be rebuilt.
 */
namespace Dalrotia.Connect.Installer.REST.Paths.Backend.V2
{
    /// <summary>
    /// Well known endpoints of the backend.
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
        public const string IoTDevices = "/v2/iot-devices";
        public const string Users = "/v2/users";
        public const string Me = "/v2/me";
        public const string Ping = "/v2/ping";
        public const string IoTVendors = "/v2/iot-vendors";
        public const string IoTIdentifiers = "/v2/iot-identifiers";
    }
}
