/*
 * Models Windows update data from the event log: named update event ids, one raw event with
 * provider, description and time, and a reboot entry that marks whether it came from an update and
 * links the related event.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public enum WindowsUpdate
    {
        InstallationSuccessful = 19,
        InstallationFailed = 20,
        UpdateDownloaded = 41,
        InstallationStarted = 43,
        DownloadStarted = 44
    };

    public class WindowsEvent
    {
        public int EventId { get; set; }
        public string ProviderName { get; set; }
        public string Description { get; set; }
        public DateTime Time { get; set; }
    }

    public class WindowsReboot
    {
        public DateTime Time { get; set; }
        public bool IsUpdate { get; set; }
        public WindowsEvent UpdateEvent { get; set; }
    }
}
