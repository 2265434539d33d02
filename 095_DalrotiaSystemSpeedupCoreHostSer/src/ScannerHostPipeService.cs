using System;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Base service to use named pipes
    /// </summary>
    public abstract class ScannerHostPipeService : HostBaseService, IDisposable
    {
        /// <summary>
        /// Defines the used log modules
        /// </summary>
        protected const LogModule LogModules = LogModule.ServiceHostManager;

        private ISettingsServiceHost _settingsService;
        private IUnityContainer _container;

        /// <summary>
        /// Gets or sets the settings service
        /// </summary>
        [Dependency]
        public ISettingsServiceHost SettingsService
        {
            get { return _settingsService; }
            set
            {
                // Assigning a new service does not unsubscribe from the old one, and only the
                // service assigned last is unsubscribed in Dispose.
                _settingsService = value;
                if (_settingsService != null)
                {
                    // Subscribes so derived services can react to setting changes through
                    // SettingsServiceValueChanged.
                    _settingsService.ValueChanged += SettingsServiceValueChanged;
                }
            }
        }

        /// <summary>
        /// Gets or sets the StatisticsService
        /// </summary>
        [Dependency]
        public IStatisticsServiceHost StatisticsService { get; set; }

        /// <summary>
        /// Gets or sets the database service
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        /// Gets or sets the LicenseService
        /// </summary>
        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        /// <summary>
        ///  Gets or sets the container
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;
                // OnContainerSet runs during injection. Derived overrides may resolve from the
                // container but must not depend on properties injected after it.
                if (_container != null)
                    OnContainerSet();
            }
        }

        /// <summary>
        /// Gets or sets the name of the service
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Event Handler for the ValueChanged event of the SettingsService
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event parameters</param>
        protected virtual void SettingsServiceValueChanged(object sender, SettingsSetArgs e)
        {
            Log.Spam(LogModules, "SettingsServiceValueChanged: <" + GetType().Name + "> " + e.Key + ":" + e.Section + ":" + e.Value);
        }

        /// <summary>
        /// Called when container is set.
        /// </summary>
        protected virtual void OnContainerSet()
        {
            Log.Spam(LogModules, "OnContainerSet: <" + GetType().Name + ">");
        }

        /// <summary>
        /// Dispose the resources used by the service
        /// </summary>
        public void Dispose()
        {
            // Throws NullReferenceException if SettingsService was never injected.
            this.SettingsService.ValueChanged -= SettingsServiceValueChanged;
        }
    }
}
