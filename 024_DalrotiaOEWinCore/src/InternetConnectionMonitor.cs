// The internet connection monitor the OE classes create (first commit lacks the class).
using System;
using System.Net.NetworkInformation;
using System.Threading;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>Connected while the machine has a working network interface; tells its subscribers when that changes.</summary>
    [System.ComponentModel.Composition.Export(typeof(IInternetConnectionMonitor))]
    public class InternetConnectionMonitor : IInternetConnectionMonitor
    {
        private int status = (int)InternetConnectionStatus.Unknown;

        public InternetConnectionMonitor()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, args) => Update();
        }

        public event EventHandler<StatusChangedEventArgs<InternetConnectionStatus>> StatusChanged;

        public InternetConnectionStatus LastKnownStatus => (InternetConnectionStatus)status;

        public void InitializeAsync()
        {
            ThreadPool.QueueUserWorkItem(state => Update());
        }

        private void Update()
        {
            var current = NetworkInterface.GetIsNetworkAvailable() ? InternetConnectionStatus.Connected : InternetConnectionStatus.Disconnected;
            if (Interlocked.Exchange(ref status, (int)current) != (int)current)
                StatusChanged?.Invoke(this, new StatusChangedEventArgs<InternetConnectionStatus>(current));
        }
    }
}
