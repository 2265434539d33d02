/*
 * Responses for boot time history and system state. The history response holds one item per entry,
 * each with a date, a long duration and a reason, plus an int LastOptimizationIndex; every item is
 * itself a full DefaultResponse.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class BootTimeGetHistoryItemResponse : DefaultResponse
    {
        public DateTime Date { get; set; }

        public long Duration { get; set; }

        public BootTimeReason Reason { get; set; }
    }

    [Serializable]
    public class BootTimeGetHistoryResponse : DefaultResponse
    {
        public List <BootTimeGetHistoryItemResponse> Items { get; set; }

        public int LastOptimizationIndex { get; set; }
    }

    [Serializable]
    public class BootTimeGetSystemStateResponse : DefaultResponse
    {
        public BootTimeSystemState State { get; set; }
    }
}
