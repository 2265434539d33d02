/*
 * Returns the path, file name and modification time of one item from duplicate-file results.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class FetchDuplicateItemInfosResponse : DefaultResponse
    {
        public string Path { get; set; }
        public string FileName { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
