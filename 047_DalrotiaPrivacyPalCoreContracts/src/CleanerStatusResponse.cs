/*
 * Clean status from GetStatus and progress events: cleaner total, active cleaner and overall
 * progress, all Int32.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class CleanerStatusResponse : DefaultResponse
    {
        public Int32 TotalCleaners { get; set; }
        public Int32 ActiveCleaner { get; set; }
        public Int32 TotalProgress { get; set; }
    }
}
