/*
 * Serializable reply with totals of repaired items and sizes and of checked items and sizes, each
 * initialised to 0.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class RepairStatusResponse : DefaultResponse
    {
        public Int64 TotalRepairedItems = 0;
        public Int64 TotalRepairedSize = 0;
        public Int64 CheckedRepairItems = 0;
        public Int64 CheckedRepairSize = 0;
    }
}
