using System;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Represents the status of the cleaner.
    /// </summary>
    [Serializable]
    public class MasterCleanerStatistics
    {
        /// <summary>
        /// Current "maximum" number of categories or items. This number grows if the progress increases.
        /// </summary>
        public Int32 Progress { get; set; }

        /// <summary>
        /// Number of issues during the scan.
        /// </summary>
        public Int64 Items { get; set; }

        /// <summary>
        /// Size of the issues during the scan.
        /// </summary>
        public Int64 Size { get; set; }
    }

}
