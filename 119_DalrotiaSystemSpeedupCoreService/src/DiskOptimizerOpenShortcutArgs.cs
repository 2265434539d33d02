using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Opens the given shortcut.
    /// </summary>
    [Serializable]
    public class DiskOptimizerOpenShortcutArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the shortcut.
        /// </summary>
        public DiskOptimizerShortcut Shortcut { get; set; }
    }
}
