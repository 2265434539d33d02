/*
 * Tracks whether any network is up for the analytics tracker. IsAvailable is seeded at
 * construction, then updated from the system's network-availability event before that event is
 * forwarded to subscribers.
 */
using Dalrotia.Common.Mixpanel;
using Serilog;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Dalrotia.VPN.Core.Win
{
    internal class MixpanelAvailabilityMonitor : IMixpanelAvailabilityMonitor
    {
        public event EventHandler<EventArgs> AvailabilityChanged;
        public bool IsAvailable { get; private set; }

        public MixpanelAvailabilityMonitor()
        {
            try
            {
                IsAvailable = NetworkInterface.GetIsNetworkAvailable();
                NetworkChange.NetworkAvailabilityChanged += NetworkConnectivityWatcher;
            }
            catch (SocketException e)
            {
                // If the check throws, IsAvailable stays false and no system event is subscribed.
                Log.Error(e, "Failed to check Mixpanel availability.");
            }
        }

        private void NetworkConnectivityWatcher(object sender, NetworkAvailabilityEventArgs eventArgs)
        {
            // Updated before raising so that handlers read the new value.
            IsAvailable = eventArgs.IsAvailable;
            AvailabilityChanged?.Invoke(sender, eventArgs);
        }
    }
}
