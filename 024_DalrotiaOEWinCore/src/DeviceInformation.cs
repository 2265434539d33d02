// The device's ids, type and name (first commit lacks the class).
using System;
using System.Globalization;

namespace Dalrotia.OE.WinCore
{
    public class DeviceInformation : IDeviceInformation, Dalrotia.OE.WinCore.Interface.IDeviceInformation
    {
        private static DeviceInformation instance;

        public static DeviceInformation Instance => instance ?? (instance = new DeviceInformation());

        /// <summary>The hardware id when it is used and known, else the generated one.</summary>
        public string DeviceId => UseHardwareDeviceId && !string.IsNullOrEmpty(HardwareDeviceId) ? HardwareDeviceId : GeneratedDeviceId;

        public bool UseHardwareDeviceId
        {
            get { return HardwareDeviceInfo.UseHardwareDeviceId; }
            set { HardwareDeviceInfo.UseHardwareDeviceId = value; }
        }

        public string HardwareDeviceId => HardwareDeviceInfo.DeviceId;

        public string[] HardwareDeviceIdValues => HardwareDeviceInfo.HardwareDeviceIdValues;

        /// <summary>A random id made once and kept in the shared settings.</summary>
        public string GeneratedDeviceId => GetOrCreate("GeneratedDeviceId");

        public string TelemetryId => GeneratedTelemetryId;

        public string GeneratedTelemetryId => GetOrCreate("GeneratedTelemetryId");

        public string DeviceType => HardwareDeviceInfo.DeviceType;

        public string DeviceName => Environment.MachineName;

        public CultureInfo Culture => CultureInfo.CurrentCulture;

        private static string GetOrCreate(string key)
        {
            var value = OeSharedSettingsAccessor.Instance.Get(key);
            if (string.IsNullOrEmpty(value))
            {
                value = Guid.NewGuid().ToString();
                OeSharedSettingsAccessor.Instance.Set(key, value);
            }
            return value;
        }
    }
}
