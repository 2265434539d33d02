using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Lifetime cleaner totals across all repairs.
    /// </summary>
    [Serializable]
    public class StatisticsGetTotalResponse : DefaultResponse
    {
        public long TotalCleanerRepairedSize { get; set; }
        public long TotalCleanerIssuesSolved { get; set; }
    }
}
