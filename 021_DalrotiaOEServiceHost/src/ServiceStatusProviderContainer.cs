/*
 * Gathers every IServiceStatusProvider into one view. Lookups by service identifier return data
 * from the first provider whose GetDeviceInfoIdentifier matches. GetDeviceStatus merges all
 * providers into one DeviceStatus keyed by identifier. The providers' four events are raised again
 * as the container's own events, with the container as sender. The provider list is loaded lazily
 * from DiContainer.CompositionContainer on first access, unless the list-taking constructor
 * supplied one. Either way, the container's handlers are subscribed to each provider in that list
 * when it is set.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.ServiceModel;

    /// <summary>
    /// MEF builds the container through the parameterless constructor, so in that case the
    /// providers come from the lazy getter.
    /// </summary>
    [Export(typeof(IServiceStatusProviderContainer))]
    public class ServiceStatusProviderContainer : IServiceStatusProviderContainer
    {
        private System.Collections.Generic.IEnumerable<IServiceStatusProvider> serviceStatusProviders;

        [ImportingConstructor]
        public ServiceStatusProviderContainer()
        {
        }

        /// <summary>
        /// Assigning through the property subscribes to the supplied providers at once; a null
        /// sequence throws in the foreach of RegisterToServiceStatusProviderEvents.
        /// </summary>
        public ServiceStatusProviderContainer(System.Collections.Generic.IEnumerable<IServiceStatusProvider> serviceStatusProviders)
        {
            this.ServiceStatusProviders = serviceStatusProviders;
        }

        public event EventHandler<ServiceStateChangedEventArgs> ServiceStateChanged;

        public event EventHandler<EventArgs> DeviceStatusChanged;

        public event EventHandler<ServiceNameChangedEventArgs> ServiceNameChanged;

        public event EventHandler<InstallLocationChangedEventArgs> InstallLocationChanged;

        private System.Collections.Generic.IEnumerable<IServiceStatusProvider> ServiceStatusProviders
        {
            get
            {
                // The null test means the composition container is queried, and its providers
                // subscribed, only on the first access.
                if (this.serviceStatusProviders == null)
                {
                    var providers = DiContainer.CompositionContainer.GetExportedValues<IServiceStatusProvider>();
                    this.serviceStatusProviders = providers;
                    this.RegisterToServiceStatusProviderEvents(providers);               
                }

                return this.serviceStatusProviders;
            }

            // Each assignment subscribes the container to every provider in the new value.
            set
            {
                this.serviceStatusProviders = value;
                this.RegisterToServiceStatusProviderEvents(value);
            }
        }

        private void RegisterToServiceStatusProviderEvents(System.Collections.Generic.IEnumerable<IServiceStatusProvider> serviceStatusProviders)
        {
            foreach (var provider in serviceStatusProviders)
                {
                    provider.DeviceStateChanged += this.DeviceStatusProvider_DeviceStateChanged;
                    provider.DeviceStatusChanged += this.DeviceStatusProvider_DeviceStatusChanged;
                    provider.ServiceNameChanged += this.DeviceStatusProvider_ServiceNameChanged;
                    provider.InstallLocationChanged += this.DeviceStatusProvider_InstallLocationChanged;
                }        
        }

        public Status? GetServiceState(string serviceIdentifier)
        {
            // The first matching provider wins; null means no provider has that identifier, not a
            // particular state.
            foreach (var provider in this.ServiceStatusProviders)
            {
                if (provider.GetDeviceInfoIdentifier().Equals(serviceIdentifier))
                {
                    return provider.DeviceState;
                }
            }

            return null;
        }

        public DeviceStatus GetDeviceStatus()
        {
            var deviceStatus = new DeviceStatus();

            foreach (var provider in this.ServiceStatusProviders)
            {
                // Each provider's info is stored under that provider's own identifier.
                deviceStatus[provider.GetDeviceInfoIdentifier()] = provider.GetDeviceInfo();
            }

            return deviceStatus;
        }

        public string GetServiceName(string serviceIdentifier)
        {
            foreach (var provider in this.ServiceStatusProviders)
            {
                if (provider.GetDeviceInfoIdentifier().Equals(serviceIdentifier))
                {
                    return provider.ServiceName;
                }
            }

            return null;
        }

        public string GetInstallLocation(string serviceIdentifier)
        {
            // Uses the same first-match rule as the loops above: Where filters before Select, and
            // FirstOrDefault stops at the first hit. GetInstallLocation therefore runs only for
            // the first matching provider, and the result is null when none matches.
            return
                this.ServiceStatusProviders.Where(m => m.GetDeviceInfoIdentifier() == serviceIdentifier).Select(
                    g => g.GetInstallLocation()).FirstOrDefault();
        }

        private void DeviceStatusProvider_DeviceStateChanged(object sender, StatusChangedEventArgs<Status> statusChangedEventArgs)
        {
            // Events from senders that are not providers are dropped, because the provider is
            // needed to tag the forwarded event with its identifier.
            var provider = sender as IServiceStatusProvider;

            if (provider == null)
            {
                return;
            }

            // SafeInvoke is an extension method, so calling it on an event with no subscribers
            // passes null to it rather than failing at the call site.
            this.ServiceStateChanged.SafeInvoke(this, new ServiceStateChangedEventArgs(provider.GetDeviceInfoIdentifier(), statusChangedEventArgs.NewStatus));
        }

        private void DeviceStatusProvider_DeviceStatusChanged(object sender, EventArgs e)
        {
            var provider = sender as IServiceStatusProvider;

            if (provider == null)
            {
                return;
            }

            // The provider's own arguments are replaced by EventArgs.Empty, so subscribers learn
            // only that some status changed and must call GetDeviceStatus for details.
            this.DeviceStatusChanged.SafeInvoke(this, EventArgs.Empty);
        }

        private void DeviceStatusProvider_ServiceNameChanged(object sender, ServiceNameChangedEventArgs serviceNameChangedEventArgs)
        {
            var provider = sender as IServiceStatusProvider;

            if (provider == null)
            {
                return;
            }

            // The arguments are forwarded unchanged; only the sender is replaced by the container.
            this.ServiceNameChanged.SafeInvoke(this, serviceNameChangedEventArgs);
        }

        private void DeviceStatusProvider_InstallLocationChanged(object sender, InstallLocationChangedEventArgs installLocationChangedEventArgs)
        {
            var provider = sender as IServiceStatusProvider;

            if (provider == null)
            {
                return;
            }

            this.InstallLocationChanged.SafeInvoke(this, installLocationChangedEventArgs);
        }
    }
}
