/*
 * Reports two 64-bit counts of unoptimized boot items, all of them and the safe ones, with
 * Response starting Ok.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class BootScanGetStatusResponse : DefaultResponse
    {
        public long UnoptimizedTotalItemsCount { get; set; }

        public long UnoptimizedSafeItemsCount { get; set; }
    }
}
