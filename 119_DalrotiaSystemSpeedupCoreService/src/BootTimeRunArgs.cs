using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Parameters for boot time measurement
    /// </summary>
    [Serializable]
    public class BootTimeRunArgs : DefaultArgs
    {
        /// <summary>
        /// Unique identifier of Speed Up session session
        /// </summary>
        public int SessionId { get; set; }
    }
}
