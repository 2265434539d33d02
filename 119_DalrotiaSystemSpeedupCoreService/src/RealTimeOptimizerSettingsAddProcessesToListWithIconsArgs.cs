using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Adds items with icons to the named list.
    /// </summary>
    [Serializable]
    public class RealTimeOptimizerSettingsAddProcessesToListWithIconsArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the name of the list.
        /// </summary>
        /// <value>
        /// The name of the list.
        /// </value>
        public RealTimeOptimizerSettingsLists ListName { get; set; }

        /// <summary>
        /// Gets the processes.
        /// </summary>
        /// <value>
        /// The processes.
        /// </value>
        public List<RealTimeOptimizerSettingsListItem> Processes { get; set; }

    }
}
