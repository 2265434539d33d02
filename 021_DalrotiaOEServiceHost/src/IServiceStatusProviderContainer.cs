/*
 * Answers per-service queries for state, name and install location, plus the device status, and
 * raises a matching event when one of them changes; GetServiceState may return null.
 */
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceStatusProviderContainer
    {
        event EventHandler<ServiceStateChangedEventArgs> ServiceStateChanged;

        event EventHandler<EventArgs> DeviceStatusChanged;

        event EventHandler<ServiceNameChangedEventArgs> ServiceNameChanged;

        event EventHandler<InstallLocationChangedEventArgs> InstallLocationChanged;

        ServiceModel.Status? GetServiceState(string serviceIdentifier);

        DeviceStatus GetDeviceStatus();

        string GetServiceName(string serviceIdentifier);

        string GetInstallLocation(string serviceIdentifier);
    }
}
