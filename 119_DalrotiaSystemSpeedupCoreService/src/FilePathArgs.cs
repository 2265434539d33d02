using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments containing the information about FilePath
    /// Used by Masterservice.
    /// </summary>
    [Serializable]
    public class FilePathArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the filepathname.
        /// </summary>
        public string FilePath { get; set; }
    }
}
