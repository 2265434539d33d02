/*
 * Carries a single whole BootStoreItem and its session number, for an apply request on one item.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootApplyOptimizeItemArgs : DefaultArgs
    {
        public int SessionId { get; set; }

        public BootStoreItem Item { get; set; }
    }
}
