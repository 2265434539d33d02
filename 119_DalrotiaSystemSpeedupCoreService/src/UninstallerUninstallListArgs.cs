using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Applications to uninstall in one request; the repair and modify flags apply to the whole
    /// list.
    /// </summary>
    [Serializable]
    public class UninstallerUninstallListArgs : DefaultArgs
    {

        /// <summary>
        /// Gets or sets the Applications to be uninstalled.
        /// </summary>
        public List<ApplicationItem> ApplicationsToUninstall { get; set; }

        /// <summary>
        /// Requests a repair rather than a plain uninstall.
        /// </summary>
        public bool IsRepair { get; set; }
        /// <summary>
        /// Requests a modify run rather than a plain uninstall.
        /// </summary>
        public bool IsModify { get; set; }
    }
}
