/*
 * Selects the consolidation type whose desktop cleaner extensions are loaded; it adds only this
 * one member to DefaultArgs.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Load extension arguments.
    /// </summary>
    [Serializable]
    public class DesktopCleanerLoadExtensionsArgs : DefaultArgs
    {
        public DesktopCleanerConsolidationType ConsolidationType { get; set; }
    }
}
