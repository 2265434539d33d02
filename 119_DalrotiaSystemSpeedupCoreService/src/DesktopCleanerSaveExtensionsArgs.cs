using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Replaces the extension list for one consolidation type with Extensions.
    /// </summary>
    [Serializable]
    public class DesktopCleanerSaveExtensionsArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the type of the extensions to be consolidated.
        /// </summary>
        public DesktopCleanerConsolidationType ConsolidationType { get; set; }

        /// <summary>
        /// Gets or sets the new extension list.
        /// </summary>
        public List<string> Extensions { get; set; }
    }
}
