/*
 * Serializable reply with two counts of unoptimized boot items, a total and a safe count, plus the
 * inherited result code.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootScanGetStatusResponse : DefaultResponse
    {
        public Int64 UnoptimizedTotalItemsCount { get; set; }
        public Int64 UnoptimizedSafeItemsCount { get; set; }
        /// <summary>
        /// Both counts start at 0 and Response starts as Ok.
        /// </summary>
        public BootScanGetStatusResponse() : base() { }
    }
}
