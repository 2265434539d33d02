using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Loads the extension list for one consolidation type.
    /// </summary>
    [Serializable]
    public class DesktopCleanerLoadExtensionsArgs : DefaultArgs
    {

        /// <summary>
        /// Gets or sets the type of the extensions to be consolidated.
        /// </summary>
        public DesktopCleanerConsolidationType ConsolidationType { get; set; }
    }
}
