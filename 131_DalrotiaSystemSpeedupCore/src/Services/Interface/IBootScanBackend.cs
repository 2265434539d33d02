/*
 * Enumerates a session's startup entries of four kinds: files, registry entries, services and
 * scheduled tasks. Each kind comes back as its own item type derived from IStartupItemBase.
 */
using System.Collections.Generic;
using Microsoft.Win32.TaskScheduler;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootScanBackend
    {
        List<IFileStartupItem> GetFileStartup(int sessionId);
        List<IRegistryStartupItem> GetRegistryStartup(int sessionId);
        List<IServiceStartupItem> GetServiceStartup(int sessionId);
        List<ISchedulerStartupItem> GetSchedulerStartup(int sessionId);
    }
}
