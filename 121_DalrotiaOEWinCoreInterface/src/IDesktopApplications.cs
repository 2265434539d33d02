/*
 * Service module that reports desktop app info and install state by service id, optionally per
 * user SID, and raises dictionary-change events.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IDesktopApplications : IServiceModule
    {
        event EventHandler<DesktopApplicationDictionaryChangedEventArgs> ApplicationDictionaryChanged;

        bool IsStarted { get; }

        AppInfo GetAppInfo(string serviceId, string userSid = null);

        bool IsApplicationInstalled(string serviceId, string userSid);
    }
}
