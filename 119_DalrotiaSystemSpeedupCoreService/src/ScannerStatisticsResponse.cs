/*
 * Serializable scanner totals held as 64-bit fields: counts and sizes of all found items and of
 * the checked ones.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ScannerStatisticsResponse : DefaultResponse
    {
        public long TotalFoundItems;
        public long TotalFoundSize;        
        public long CheckedFoundItems;
        public long CheckedFoundSize;
    }
}
