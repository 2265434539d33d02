using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Asks for the state of one profile type.
    /// </summary>
    [Serializable]
    public class DiskOptimizerGetProfileStateArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the profile type.
        /// </summary>
        public DiskOptimizerProfileType ProfileType { get; set; }
    }
}
