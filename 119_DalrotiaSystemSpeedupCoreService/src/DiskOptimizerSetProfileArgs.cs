using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Applies the given profile.
    /// </summary>
    [Serializable]
    public class DiskOptimizerSetProfileArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the profile.
        /// </summary>
        public DiskOptimizerProfile Profile { get; set; }
    }
}
