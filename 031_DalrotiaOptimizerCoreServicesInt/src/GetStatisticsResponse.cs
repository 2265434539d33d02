using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Represents the result of a call to GetStatus
    /// </summary>
    [Serializable]
    public class StatisticsGetCleanerResponse : DefaultResponse
    {
        /// <summary>
        /// Timestamps of the last scan and the last repair. Each Canceled flag reports whether that
        /// run was stopped before it ended.
        /// </summary>
        public DateTime LastScanTimestamp { get; set; }
        public DateTime LastRepairTimestamp { get; set; }

        public Boolean LastScanCanceled { get; set; }
        public Boolean LastRepairCanceled { get; set; }

        public Int64 LastScanFoundItems { get; set; }
        public Int64 LastScanFoundSize { get; set; }
        public Int64 LastRepairRepairedItems { get; set; }
        public Int64 LastRepairRepairedSize { get; set; }
        /// <summary>
        /// Product under which the last scan ran.
        /// </summary>
        public LicenseProduct LastScanProduct { get; set; }
        public Int64 LastScanCheckedItems { get; set; }
    }

    /// <summary>
    /// Represents the result of a call to GetTotal
    /// </summary>
    [Serializable]
    public class StatisticsGetTotalResponse : DefaultResponse
    {
        public Int64 TotalCleanerRepairedSize { get; set; }
        public Int64 TotalCleanerIssuesSolved { get; set; }
    }

    [Serializable]
    public class StatisticsBenefitItem
    {
        /// <summary>
        /// Benefit value recorded at Date.
        /// </summary>
        public Int64 Value { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// Represents the result of a call to GetBenefits
    /// </summary>
    [Serializable]
    public class StatisticsGetBenefitsResponse : DefaultResponse
    {
        /// <summary>
        /// List of values.
        /// </summary>
        public List<StatisticsBenefitItem> Items { get; set; }
    }
}
