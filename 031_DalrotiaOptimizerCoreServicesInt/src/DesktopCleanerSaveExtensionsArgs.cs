/*
 * Pairs a consolidation type with the list of extensions to save for it. The load request uses the
 * same consolidation type to read them back.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Save extension arguments.
    /// </summary>
    [Serializable]
    public class DesktopCleanerSaveExtensionsArgs : DefaultArgs
    {
        public DesktopCleanerConsolidationType ConsolidationType { get; set; }

        /// <summary>
        /// A public list property with no initializer, so it is null until the caller sets it.
        /// </summary>
        public List<string> Extensions { get; set; }
    }
}
