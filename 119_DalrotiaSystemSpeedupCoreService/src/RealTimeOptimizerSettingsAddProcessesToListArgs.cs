using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Adds process names to the named list.
    /// </summary>
    [Serializable]
    public class RealTimeOptimizerSettingsAddProcessesToListArgs : DefaultArgs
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
        public List<string> Processes { get; set; }

    }
}
