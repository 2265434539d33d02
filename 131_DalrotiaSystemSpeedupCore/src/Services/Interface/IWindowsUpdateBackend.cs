using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Reports update-related reboots and the pending state; each WindowsReboot carries its time,
    /// an IsUpdate flag and the related WindowsEvent.
    /// </summary>
    public interface IWindowsUpdateBackend
    {
        /// <summary>
        /// Get the list of Windows Update reboot from the system
        /// </summary>
        /// <param name="amountOfListEntries">Amount of retrieved Windows Update reboot data  </param>
        /// <returns>Windows Update reboot list with given amount of windows update informations</returns>
        List<WindowsReboot> GetWindowsUpdateList(int amountOfListEntries);

        /// <summary>
        /// Determines whether Windows has a pending update
        /// </summary>
        /// <returns>true if Windows has a pending update</returns>
        bool IsWindowsUpdatePending();
    }
}
