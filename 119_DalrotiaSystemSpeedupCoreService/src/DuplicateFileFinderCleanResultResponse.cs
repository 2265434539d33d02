/*
 * Reports a duplicate-file clean as two long values: the size cleaned and the total available
 * size.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class DuplicateFileFinderCleanResultResponse : DefaultResponse
    {
        public long CleanedSize { get; set; }
        public long TotalAvailableSize { get; set; }
    }
}
