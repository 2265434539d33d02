using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public enum DesktopCleanerConsolidationType
    {
        /// <summary>
        /// Numbering starts at 1, so a zero value matches no consolidation type.
        /// </summary>
        Documents = 1,
        Images    = 2,
        // used by the settings page (140) for a list of neither type, declared nowhere
        None
    }
}
