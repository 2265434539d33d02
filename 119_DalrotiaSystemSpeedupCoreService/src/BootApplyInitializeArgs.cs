using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Prepares boot optimization for a session before any items are applied.
    /// </summary>
    [Serializable]
    public class BootApplyInitializeArgs : DefaultArgs
    {
        /// <summary>
        /// Value used for progress reports on GUI side
        /// </summary>
        public int SessionId;
    }
}
