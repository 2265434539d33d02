using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Boot Item to optimize (change the status)
    /// </summary>
    [Serializable]
    public class BootApplyOptimizeItem
    {
        /// <summary>
        /// Identifier of the boot store item whose state changes.
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// State written to the item when optimization is applied.
        /// </summary>
        public BootStoreItemState NewState { get; set; }
    }

    /// <summary>
    /// Parameters for applying the boot optimization
    /// </summary>
    [Serializable]
    public class BootApplyOptimizeArgs : DefaultArgs
    {
        /// <summary>
        /// Value used for progress reports on GUI side
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// Create or not a restore point before applying the changes
        /// </summary>
        public bool CreateRestorePoint { get; set; }

        /// <summary>
        /// Name of the restore point (if used)
        /// </summary>
        public string RestorePointName { get; set; }

        /// <summary>
        /// Item to optimized
        /// </summary>
        public List<BootApplyOptimizeItem> Items { get; set; }

        /// <summary>
        /// Performance of optimization
        /// </summary>
        public BootOptimizeMode Mode { get; set; }

        /// <summary>
        /// Origin of the change (customer or monitor)
        /// </summary>
        public ChangeOrigin Origin { get; set; }
    }
}
