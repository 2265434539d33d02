using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Totals in bytes and counts, over all repaired items and over the checked ones.
    /// </summary>
    [Serializable]
    public class RepairStatusResponse : DefaultResponse
    {
        public long TotalRepairedItems;   //!<  count of total repaired items
        public long TotalRepairedSize;    //!<  total size of repaired items [byte]
        public long CheckedRepairItems;   //!<  count of checked repaired items
        public long CheckedRepairSize;    //!<  total size of checked repaired items [byte]
    }
}
