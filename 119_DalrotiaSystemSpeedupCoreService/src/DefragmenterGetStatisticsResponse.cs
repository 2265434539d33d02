/*
 * Response listing, for each drive, a numeric id, the drive string and the time of its last
 * defragmentation.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class DefragmenterGetStatisticsResponseItem
    {
        public long Id { get; set; }
        public string Drive { get; set; }
        public DateTime LastDefragmentation { get; set; }
    }

    [Serializable]
    public class DefragmenterGetStatisticsResponse : DefaultResponse
    {
        /// <summary>
        /// One entry per reported drive.
        /// </summary>
        public List<DefragmenterGetStatisticsResponseItem> Drives { get; set; }
    }
}
