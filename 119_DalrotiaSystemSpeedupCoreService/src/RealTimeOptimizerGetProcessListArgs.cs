using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Requests one process list; Default supplies items with icons.
    /// </summary>
    [Serializable]
    public class RealTimeOptimizerGetProcessListArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the name of the list.
        /// </summary>
        public RealTimeOptimizerSettingsLists ListName { get; set; }

        /// <summary>
        /// Gets or sets the default list.
        /// </summary>
        public List<RealTimeOptimizerSettingsListItem> Default { get; set; }
    }
}
