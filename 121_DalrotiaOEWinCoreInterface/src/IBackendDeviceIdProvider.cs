/*
 * Supplies a device id either directly or through success and error callbacks, and raises
 * DeviceIdChanged.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IBackendDeviceIdProvider
    {
        event EventHandler<EventArgs> DeviceIdChanged;

        string GetDeviceId();

        void GetDeviceIdAsync(
            Action<string> successCallback,
            Action<Exception> errorCallback);
    }
}
