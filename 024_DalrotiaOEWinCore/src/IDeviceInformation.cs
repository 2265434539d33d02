/*
 * Declares device identity data: DeviceId next to a hardware and a generated ID, a settable
 * UseHardwareDeviceId flag, type, name and culture.
 */
using System.Globalization;

namespace Dalrotia.OE.WinCore
{
    public interface IDeviceInformation
    {
        string DeviceId { get; }
        bool UseHardwareDeviceId { get; set; }
        string HardwareDeviceId { get; }
        string GeneratedDeviceId { get; }
        string DeviceType { get; }
        string DeviceName { get; }
        CultureInfo Culture { get; }
        string[] HardwareDeviceIdValues { get; }
    }
}
