using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Starts boot analysis; the flags change when and whether protection runs.
    /// </summary>
    [Serializable]
    public class BootScanAnalyzeArgs : DefaultArgs
    {
        /// <summary>
        /// Value used for progress reports on GUI side
        /// </summary>
        public int SessionId;
        /// <summary>
        /// Marks a request raised by boot watching rather than by the user.
        /// </summary>
        public bool FromBootWatch;

        /// <summary>
        /// Executes protection scan even if the analyzer is working in background
        /// </summary>
        public bool ForceProtection;
    }
}
