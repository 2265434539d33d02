/*
 * Describes a batch request to apply new states to boot store items in one session. Each
 * BootApplyOptimizeItem pairs an item Id with its target state.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootApplyOptimizeItem
    {
        public long Id { get; set; }

        public BootStoreItemState NewState { get; set; }
    }

    [Serializable]
    public class BootApplyOptimizeArgs : DefaultArgs
    {
        public int SessionId { get; set; }

        public bool CreateRestorePoint { get; set; }

        public string RestorePointName { get; set; }

        /// <summary>
        /// Each entry names an item by its long Id, not by its hash Key.
        /// </summary>
        public List<BootApplyOptimizeItem> Items { get; set; }

        public BootOptimizeMode Mode { get; set; }
    }
}
