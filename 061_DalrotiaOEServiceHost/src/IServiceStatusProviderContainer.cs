/*
 * Gives access to status providers looked up by service identifier: a single provider, its state
 * or install location, the full provider list, and an overall device status. Events report state,
 * status and install-location changes, and providers being created or removed. Removal passes only
 * the identifier string.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceStatusProviderContainer
    {
        event EventHandler<ServiceStateChangedEventArgs> ServiceStateChanged;
        event EventHandler<ServiceStatusChangedEventArgs> ServiceStatusChanged;
        event EventHandler<InstallLocationChangedEventArgs> InstallLocationChanged;
        event EventHandler<EventArgs<IServiceStatusProvider>> ServiceStatusProviderCreated;
        event EventHandler<EventArgs<string>> ServiceStatusProviderRemoved;

        StatusData GetServiceState(string serviceIdentifier);
        IServiceStatusProvider GetServiceStatusProvider(string serviceIdentifier);
        DeviceStatus GetDeviceStatus();
        string GetInstallLocation(string serviceIdentifier);
        List<IServiceStatusProvider> GetServiceStatusProviders();
    }
}
