using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments for querying the available (top-level) categories
    /// </summary>
    [Serializable]
    public class QueryCategoriesArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the scanner mode.
        /// </summary>
        public MasterScannerMode Mode { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryCategoriesArgs"/> class.
        /// </summary>
        public QueryCategoriesArgs()
        {
            // Advanced is the default when no mode is set.
            Mode = MasterScannerMode.Advanced;
        }
    }
}
