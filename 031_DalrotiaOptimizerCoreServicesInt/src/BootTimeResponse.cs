/*
 * Serializable replies for boot time data: a list of history entries with a date and a duration
 * each, and the current system state. LastOptimizationIndex is an Int32 kept beside the Items
 * list.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.Optimizer.Core.Services.Interface;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootTimeGetHistoryItemResponse : DefaultResponse
    {
        public DateTime Date { get; set; }
        public Int64 Duration { get; set; }
        public BootTimeGetHistoryItemResponse() : base() { }
    }

    [Serializable]
    public class BootTimeGetHistoryResponse : DefaultResponse
    {
        /// <summary>
        /// Each entry is itself a DefaultResponse, so every history item also carries its own
        /// Response code, Ok by default.
        /// </summary>
        public List<BootTimeGetHistoryItemResponse> Items { get; set; }
        public Int32 LastOptimizationIndex { get; set; }
        public BootTimeGetHistoryResponse() : base() { }
    }

    [Serializable]
    public class BootTimeGetSystemStateResponse : DefaultResponse
    {
        public BootTimeSystemState State { get; set; }
        public BootTimeGetSystemStateResponse() : base() { }
    }
}
