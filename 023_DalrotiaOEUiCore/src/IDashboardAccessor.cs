using System.Collections.Generic;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// A class that can be used from other modules to open dashboard page
    /// </summary>
    public interface IDashboardAccessor
    {
        void OpenDashboard(WinCore.Interface.OpenDashboardParameters parameters);
        /// <summary>
        /// Unlike OpenDashboard, this takes a plain string dictionary rather than
        /// OpenDashboardParameters.
        /// </summary>
        void OpenAfterInstallPage(Dictionary<string, string> extraParams);
        void OpenDashboardLoginPage();
    }
}
