/*
 * Contract exposing the last known connection status, a status-change event and an asynchronous
 * initialization call.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IInternetConnectionMonitor
    {
        event EventHandler<StatusChangedEventArgs<InternetConnectionStatus>> StatusChanged;

        InternetConnectionStatus LastKnownStatus { get; }

        void InitializeAsync();
    }

}
