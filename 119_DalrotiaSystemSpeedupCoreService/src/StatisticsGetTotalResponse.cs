/*
 * Lifetime totals for cleaner repairs and for junk, privacy and registry issues, each held as a
 * long count or size.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class StatisticsGetTotalResponse : DefaultResponse
    {
        public long TotalCleanerRepairedSize { get; set; }
        public long TotalCleanerIssuesSolved { get; set; }
        // the totals the licence-expired dialog (140) shows
        public long JunkPrivacyDataRemoved { get; set; }
        public long RegistryIssuesSolved { get; set; }
        public long JunkPrivacyIssuesRemoved { get; set; }
    }
}
