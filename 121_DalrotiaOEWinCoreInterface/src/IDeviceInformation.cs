/*
 * Read-only device identity: device and telemetry ids in plain and generated forms, plus device
 * type, name and culture.
 */
using System.Globalization;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IDeviceInformation
    {
        string DeviceId { get; }

        string TelemetryId { get; }

        string GeneratedDeviceId { get; }

        string GeneratedTelemetryId { get; }

        string DeviceType { get; }

        string DeviceName { get; }

        CultureInfo Culture { get; }
    }
}
