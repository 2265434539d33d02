using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Runs the boot protection scan; Force overrides the configuration.
    /// </summary>
    [Serializable]
    public class BootProtectRunArgs : DefaultArgs
    {
        /// <summary>
        /// Executes protection scan even if the analyzer is disabled in config
        /// </summary>
        public bool Force;
    }
}
