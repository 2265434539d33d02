/*
 * Reports the Online Essentials state, Offline or Online, both as a current Status value and as a
 * change event.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    using System;

    public enum OnlineEssentialsStatus
    {
        Offline,
        Online
    }

    public interface IOnlineEssentialsStatusMonitor
    {
        /// <summary>
        /// Uses the same generic StatusChangedEventArgs type as the Windows service monitor, with
        /// this enum as its argument.
        /// </summary>
        event EventHandler<StatusChangedEventArgs<OnlineEssentialsStatus>> StatusChanged;

        OnlineEssentialsStatus Status { get; }
    }
}
