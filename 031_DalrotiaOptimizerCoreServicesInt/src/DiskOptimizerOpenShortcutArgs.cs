/*
 * Wraps the DiskOptimizerShortcut that is to be opened.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class DiskOptimizerOpenShortcutArgs : DefaultArgs
    {
        public DiskOptimizerShortcut Shortcut { get; set; }
    }
}
