/*
 * Reports how many items a clean removed, as an int count.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class EmptyFileFinderCleanResultResponse : DefaultResponse
    {
        public int CleanedCount { get; set; }
    }
}
