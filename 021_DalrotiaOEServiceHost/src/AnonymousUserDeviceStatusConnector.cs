/*
 * Keeps a cached snapshot of computer and service info and raises StatusChanged only when a device
 * status change produces a snapshot that differs from the cached one. Snapshots are taken only
 * while an active user session exists. Two snapshots are compared by their JSON text. A separate
 * periodic timer, created by the first start call only, runs a caller-supplied sync action at the
 * product update interval, and Dispose releases that timer.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof (IAnonymousUserDeviceStatusProvider))]
    [Export(typeof (IAnonymousUserDeviceStatusConnector))]
    public class AnonymousUserDeviceStatusConnector : IAnonymousUserDeviceStatusConnector, IDeviceStatusChangeBehavior, IAnonymousUserDeviceStatusProvider, IDisposable
    {
        private readonly IComputerAndServiceInfoFactory computerAndServiceInfoFactory;
        /// <summary>
        /// Last snapshot that differed from its predecessor; null until one is taken during an
        /// active user session.
        /// </summary>
        private ComputerAndServicesInfo currentComputerAndServiceInfo;
        private bool disposed;
        private IPeriodicTimer syncStatusTimer;

        [ImportingConstructor]
        public AnonymousUserDeviceStatusConnector(IComputerAndServiceInfoFactory computerAndServiceInfoFactory)
        {
            this.computerAndServiceInfoFactory = computerAndServiceInfoFactory;
        }

        public event EventHandler StatusChanged;

        public object CurrentComputerAndServiceInfo 
        {
            get
            {
                // Built on first read; with no active user session it stays null, so the getter
                // returns null.
                if (currentComputerAndServiceInfo == null)
                {                
                    UpdateCurrentComputerAndServiceInfo();
                }           
                
                return currentComputerAndServiceInfo;
            }
        }

        public void StartPeriodicallStatusSync(Action syncStatus)
        {
            // Only the first call creates the timer; actions passed to later calls are ignored.
            if (syncStatusTimer == null)
            {
                syncStatusTimer = new PeriodicTimer();
                syncStatusTimer.Elapsed += (sender, args) => syncStatus();
                syncStatusTimer.Start(OeProductInfo.Instance.UpdateInterval);
            }
        }

        public bool HandleDeviceStatusChange(DeviceStatus deviceStatus)
        {
            if (UpdateCurrentComputerAndServiceInfo())
            {
                StatusChanged.SafeInvoke(this, EventArgs.Empty);
            }

            // Returns true whether or not the snapshot changed or a session existed.
            return true;
        }

        private bool HasStatusChanged(ComputerAndServicesInfo previous, ComputerAndServicesInfo current)
        {
            if ((previous == null) != (current == null))
            {
                return true;
            }
                
            // Getting here with previous null means both are null, which also counts as changed.
            if (previous == null)
            {
                return true;
            }

            // Two separate objects whose serialized fields match count as unchanged.
            string s1 = JsonSerializer.SerializeToString(previous);
            string s2 = JsonSerializer.SerializeToString(current);

            return s1 != s2;
        }

        private bool UpdateCurrentComputerAndServiceInfo()
        {
            if (!SessionUtils.HasActiveUserSession())
            {
                return false;
            }

            ComputerAndServicesInfo newComputerAndServiceInfo = computerAndServiceInfoFactory.CreateComputerAndServicesInfo();

            if (HasStatusChanged(currentComputerAndServiceInfo, newComputerAndServiceInfo))
            {
                // The cache is replaced only on a change, so an equal snapshot keeps the earlier
                // instance.
                currentComputerAndServiceInfo = newComputerAndServiceInfo;
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Only managed cleanup is done; the timer exists only if periodic sync was
                    // started.
                    if (syncStatusTimer != null)
                    {
                        syncStatusTimer.Dispose();
                        syncStatusTimer = null;
                    }
                }

                disposed = true;
            }
        }
    }
}
