/*
 * Keeps one status provider per service in the manifest, keyed by service identifier, and
 * re-raises each provider's events on itself with that identifier attached. The constructor builds
 * the first set from the manifest reader's service models. After that, each ManifestUpdated
 * compares the current keys with the manifest's keys and creates or removes providers to match.
 * Providers come from the injected factory, and a service whose install checks include a
 * staticValue check gets none. Callers can look up one provider, its state or its install
 * location, or ask for a combined DeviceStatus; changes to the dictionary and the combined
 * snapshot lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [System.ComponentModel.Composition.Export(typeof(IServiceStatusProviderContainer))]
    public class ServiceStatusProviderContainer : IServiceStatusProviderContainer
    {
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IServiceStatusProviderFactory serviceStatusProviderFactory;
        private readonly IManifestReader manifestReader;
        /// <summary>
        /// Keyed by service identifier, and also the lock object for every change and for the
        /// snapshots taken in GetDeviceStatus and OnManifestUpdated.
        /// </summary>
        private readonly IDictionary<string, IServiceStatusProvider> serviceStatusProviders = new Dictionary<string, IServiceStatusProvider>();
        /// <summary>
        /// Set only once the constructor's first pass has finished; GetDeviceStatus logs an error
        /// when called before that but still answers.
        /// </summary>
        private bool serviceStatusProvidersInitialized = false;
        
        [System.ComponentModel.Composition.ImportingConstructor]
        public ServiceStatusProviderContainer(IServiceStatusProviderFactory serviceStatusProviderFactory, IManifestReader manifestReader)
        {
            this.serviceStatusProviderFactory = serviceStatusProviderFactory;
            this.manifestReader = manifestReader;
            // Subscribed before the first build, so an update that arrives during construction
            // runs the same comparison; CreateServiceStatusProvider skips identifiers that are
            // already present.
            this.manifestReader.ManifestUpdated += OnManifestUpdated;
            InitializeServiceStatusProviders();
        }

        public event EventHandler<ServiceStateChangedEventArgs> ServiceStateChanged;
        public event EventHandler<ServiceStatusChangedEventArgs> ServiceStatusChanged;
        public event EventHandler<InstallLocationChangedEventArgs> InstallLocationChanged;
        public event EventHandler<EventArgs<IServiceStatusProvider>> ServiceStatusProviderCreated;
        public event EventHandler<EventArgs<string>> ServiceStatusProviderRemoved;

        public List<IServiceStatusProvider> GetServiceStatusProviders()
        {
            return serviceStatusProviders.Values.ToList();
        }

        /// <summary>
        /// Returns null rather than throwing for an identifier with no provider, which includes
        /// services skipped because of a staticValue check; GetServiceState and GetInstallLocation
        /// behave the same way.
        /// </summary>
        public IServiceStatusProvider GetServiceStatusProvider(string serviceIdentifier)
        {
            if (serviceStatusProviders.ContainsKey(serviceIdentifier))
            {
                return serviceStatusProviders[serviceIdentifier];
            }
            return null;
        }

        public StatusData GetServiceState(string serviceIdentifier)
        {
            if (serviceStatusProviders.ContainsKey(serviceIdentifier))
            {
                return serviceStatusProviders[serviceIdentifier].DeviceState;
            }
            return null;
        }

        public DeviceStatus GetDeviceStatus()
        {
            if (!serviceStatusProvidersInitialized)
            {
                logger.Value.Error(string.Format("Not all service status providers are initialized ({0}). {1}", serviceStatusProviders.Values.Count, Environment.StackTrace));
            }

            var deviceStatus = new DeviceStatus();
            ICollection<IServiceStatusProvider> providers;
            // The values are copied under the lock so the provider calls below run outside it, and
            // a concurrent manifest update cannot change the collection while it is being
            // enumerated.
            lock (serviceStatusProviders)
            {
                providers = serviceStatusProviders.Values.ToList();
            }
            
            foreach (var serviceStatusProvider in providers)
            {
                var serviceIdentifier = serviceStatusProvider.GetServiceIdentifier();
                try
                {
                    deviceStatus[serviceIdentifier] = serviceStatusProvider.GetServiceStatus();
                }
                catch (Exception ex)
                {
                    logger.Value.Warn("Not able to get device info for " + serviceIdentifier + ". Reason: " + ex.Message);
                    // A provider that throws is logged and reported as NoChangeServiceStatus, so
                    // one service's error does not drop the other services from the result.
                    deviceStatus[serviceIdentifier] = new NoChangeServiceStatus();
                }
            }
            return deviceStatus;
        }

        public string GetInstallLocation(string serviceIdentifier)
        {
            if (serviceStatusProviders.ContainsKey(serviceIdentifier))
            {
                return serviceStatusProviders[serviceIdentifier].GetInstallLocation();
            }
            return null;
        }

        private void InitializeServiceStatusProviders()
        {            
            foreach (var serviceModel in manifestReader.GetServiceModelDictionary().Values)
            {
                CreateServiceStatusProvider(serviceModel);
            }
            serviceStatusProvidersInitialized = true;
        }

        private void OnManifestUpdated(object sender, ManifestUpdatedEventArgs e)
        {
            var serviceModelDictionary = manifestReader.GetServiceModelDictionary();
            ICollection<string> providers;
            lock(serviceStatusProviders)
            {
                providers = serviceStatusProviders.Keys.ToList();
            }
            // Compares keys only. With providers {a, b} and manifest {b, c}, a is removed and c is
            // created, while b keeps its existing provider even if its install checks changed.
            // Services skipped for staticValue never get a key, so they show up as added on every
            // update and are skipped again.
            var removedServices = providers.Except(serviceModelDictionary.Keys).ToList();
            var addedServices = serviceModelDictionary.Keys.Except(providers).ToList();

            foreach (var serviceIdentifier in removedServices)
            {
                lock (serviceStatusProviders)
                {
                    // Removal happens under the lock, and the removed event is raised afterwards,
                    // outside it.
                    serviceStatusProviders.Remove(serviceIdentifier);
                }
                ServiceStatusProviderRemoved?.Invoke(this, new EventArgs<string>(serviceIdentifier));
                logger.Value.Debug("Removed service status provider for " + serviceIdentifier);
            }

            foreach (var serviceIdentifier in addedServices)
            {                
                CreateServiceStatusProvider(serviceModelDictionary[serviceIdentifier]);
            }
        }

        /// <summary>
        /// Skips an identifier that is already present, and any model with an install check whose
        /// type is exactly "staticValue" (case-sensitive); such a service gets no provider, no
        /// events and no dictionary entry.
        /// </summary>
        private void CreateServiceStatusProvider(ServiceModel serviceModel)
        {
            if (serviceStatusProviders.ContainsKey(serviceModel.ServiceIdentifier))
            {
                return;
            }

            if (serviceModel.InstallChecks.Any(installCheck => installCheck.Type.Equals("staticValue")))
            {
                return;
            }

            var serviceStatusProvider = serviceStatusProviderFactory.Create(serviceModel.ServiceIdentifier, serviceModel.InstallChecks);
            // The created event is raised and the provider's events are wired before it is stored,
            // so lookups do not return it yet while those handlers run.
            ServiceStatusProviderCreated.SafeInvoke(this, new EventArgs<IServiceStatusProvider>(serviceStatusProvider));
            RegisterServiceModuleEvents(serviceStatusProvider);

            lock (serviceStatusProviders)
            {
                serviceStatusProviders[serviceModel.ServiceIdentifier] = serviceStatusProvider;
            }
        }

        private void RegisterServiceModuleEvents(IServiceStatusProvider serviceModule)
        {
            serviceModule.DeviceStateChanged += DeviceStatusProvider_DeviceStateChanged;
            serviceModule.DeviceStatusChanged += DeviceStatusProvider_DeviceStatusChanged;
            serviceModule.InstallLocationChanged += DeviceStatusProvider_InstallLocationChanged;
        }

        /// <summary>
        /// Each forwarder ignores senders that are not providers and re-raises the event on this
        /// container; the state and status forwarders add the sender's service identifier.
        /// </summary>
        private void DeviceStatusProvider_DeviceStateChanged(object sender, StatusChangedEventArgs<StatusData> statusChangedEventArgs)
        {
            var serviceModule = sender as IServiceStatusProvider;
            if (serviceModule == null)
            {
                return;
            }

            ServiceStateChanged.SafeInvoke(this, new ServiceStateChangedEventArgs(serviceModule.GetServiceIdentifier(), statusChangedEventArgs.NewStatus));
        }

        private void DeviceStatusProvider_DeviceStatusChanged(object sender, EventArgs e)
        {
            var serviceModule = sender as IServiceStatusProvider;
            if (serviceModule == null)
            {
                return;
            }
            // The status is read from the provider at the moment of the change; the incoming event
            // arguments carry none.
            ServiceStatusChanged.SafeInvoke(this, new ServiceStatusChangedEventArgs(serviceModule.GetServiceIdentifier(), serviceModule.GetServiceStatus()));
        }

        private void DeviceStatusProvider_InstallLocationChanged(object sender, InstallLocationChangedEventArgs installLocationChangedEventArgs)
        {
            if (!(sender is IServiceStatusProvider))
            {
                return;
            }
            // The arguments are passed on exactly as received.
            InstallLocationChanged.SafeInvoke(this, installLocationChangedEventArgs);
        }
    }
}
