/*
 * Summarises the last cleaner scan and repair: their timestamps, whether each was canceled, found,
 * checked and repaired item counts and sizes, the product used for the scan, and a stored score.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class StatisticsGetCleanerResponse : DefaultResponse
    {
        public DateTime LastScanTimestamp { get; set; }
        public DateTime LastRepairTimestamp { get; set; }
        public bool LastScanCanceled { get; set; }
        public bool LastRepairCanceled { get; set; }
        public long LastScanFoundItems { get; set; }
        /// <summary>
        /// Sizes and counts are long, so totals beyond the int range still fit.
        /// </summary>
        public long LastScanFoundSize { get; set; }
        public long LastRepairRepairedItems { get; set; }
        public long LastRepairRepairedSize { get; set; }
        public LicenseProduct LastScanProduct { get; set; }
        public long LastScanCheckedItems { get; set; }
        // set by the statistics service, read by the initial scan task; -1 = never scored
        public int LastScore { get; set; } = -1;
    }
}
