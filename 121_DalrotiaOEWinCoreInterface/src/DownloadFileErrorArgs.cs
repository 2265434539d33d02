using System;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// encapsulates the data and arguments for failed downloads
    /// </summary>
    public class DownloadFileErrorArgs : DownloadFileBaseArgs
    {
        /// <summary>
        /// Error is the only addition; the other fields are handled by the base class.
        /// </summary>
        public DownloadFileErrorArgs(string fileName, Uri fileSource, Exception error, string originalFileName)
            : base(fileName, fileSource, originalFileName)
        {
            // A null error is stored as is.
            Error = error;    
        }

        public Exception Error { get; set; }
    }
}
