using System;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// encapsulates the arguments for download events that do not contain additional data
    /// </summary>
    public class DownloadFileBaseArgs : EventArgs
    {
        /// <summary>
        /// All three values are stored as passed; none is checked for null.
        /// </summary>
        public DownloadFileBaseArgs(string fileName, Uri fileSource, string originalFileName)
        {
            FileName = fileName;
            FileSource = fileSource;
            OriginalFileName = originalFileName;
        }

        public string FileName { get; set; }
        /// <summary>
        /// Kept separately from FileName, which may differ from the name the file had at its
        /// source.
        /// </summary>
        public string OriginalFileName { get; set; }
        public Uri FileSource { get; set; }
    }
}
