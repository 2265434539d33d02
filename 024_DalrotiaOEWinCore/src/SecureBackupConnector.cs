/*
 * Reports whether the online backup client is installed as a service status, and raises
 * DeviceStateChanged when a watched registry key changes and that status differs from the last one
 * read. Start sets up the lazily created watcher and subscribes to it; Stop and Dispose dispose it
 * and clear the reference. The deviceState field is shared: every DeviceState read refreshes it.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceProcess;
using Dalrotia.OE.WinCore.Interface;
using static Dalrotia.OE.WinCore.Interface.ServiceModel;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IServiceModule))]
    public partial class SecureBackupConnector : IServiceStatusProvider, IServiceModule, IDisposable
    {
        private IRegistryKeyWatcher registryKeyWatcher;

        #region Properties

        public IRegistryKeyWatcher RegistryKeyWatcher
        {
            // Created on first access unless a watcher was assigned through the setter before
            // Start.
            get { return registryKeyWatcher ?? (registryKeyWatcher = new RegistryKeyWatcher()); }
            set { registryKeyWatcher = value; }
        }

        #endregion

        #region IServiceStatusProvider

        /// <summary>
        /// Set at construction so the first registry change is compared against the state at that
        /// time.
        /// </summary>
        private Status deviceState = GetOnlineBackupState();

        public event EventHandler DeviceStatusChanged
        {
            // Handlers are discarded, so subscribers to this event are never called.
            add { }
            remove { }
        }

        public event EventHandler<StatusChangedEventArgs<Status>> DeviceStateChanged;

        public Status DeviceState
        {
            get
            {
                // Reading the property also overwrites the cached field, which the change handler
                // relies on.
                deviceState = GetOnlineBackupState();
                return deviceState;
            }
        }
        #endregion

        #region IServiceModule
        public string Name { get { return "SecureBackupConnector"; } }

        public IDeviceStatus GetDeviceInfo()
        {
            return null;
        }

        public string GetDeviceInfoIdentifier() { return "backup"; }

        public bool IsInstallationAllowed()
        {
            // Installation is allowed only while the backup product is absent.
            return !OnlineBackupProductInfo.IsInstalled();
        }

        public bool Start()
        {
            RegistryKeyWatcher.Initialize(RegistryHive.LocalMachine, OeProductInfo.Instance.ManagedServicesRegKey);
            registryKeyWatcher.KeyDataChanged += RegistryKeyWatcherOnKeyDataChanged;
            return true;
        }

        public bool Stop()
        {
            if (registryKeyWatcher != null)
            {
                registryKeyWatcher.Dispose();
                // Clearing the field makes the next Start create a new watcher through the
                // property.
                registryKeyWatcher = null;
            }
            return true;
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
        }
        #endregion

        #region Helper Methods

        private static Status GetOnlineBackupState()
        {
            if (OnlineBackupProductInfo.IsInstalled() == false)
                return Status.NotInstalled;

            // Online Backup Client is installed, so it can not be degraded or down. 
            // EMG-1867 (Managed network > protection - component installed)
            return Status.Ok;
        }

        #endregion

        #region Events

        private void RegistryKeyWatcherOnKeyDataChanged(object sender, EventArgs eventArgs)
        {
            // The old value must be captured first, because reading DeviceState replaces the
            // cached field.
            var oldDeviceState = deviceState;
            var newDeviceState = DeviceState;

            if (oldDeviceState != newDeviceState && DeviceStateChanged != null)
            {
                DeviceStateChanged(this, new StatusChangedEventArgs<Status>(newDeviceState));
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stop checks for null, so repeated Dispose calls do nothing further.
                Stop();
            }
        }

        #endregion
    }
}
