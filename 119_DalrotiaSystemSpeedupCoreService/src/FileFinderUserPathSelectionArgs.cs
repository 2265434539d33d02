using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing the information about UserPathSelection
    /// Used by FileFinder services.
    /// </summary>
    [Serializable]
    public class FileFinderUserPathSelectionArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the userpathselection.
        /// </summary>
        public Dictionary<string, bool> UserPathSelection { get; set; }

    }
}
