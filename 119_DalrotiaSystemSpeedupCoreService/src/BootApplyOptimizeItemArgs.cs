using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Applies optimization to a single boot store item, with progress reported under the session.
    /// </summary>
    [Serializable]
    public class BootApplyOptimizeItemArgs : DefaultArgs
    {
        /// <summary>
        /// Value used for progress reports on GUI side
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// The item carries its own OptimizedState, so no separate state is sent.
        /// </summary>
        public BootStoreItem Item { get; set; }
    }
}
