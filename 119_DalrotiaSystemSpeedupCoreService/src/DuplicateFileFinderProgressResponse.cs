/*
 * Carries the duplicate-file finder's progress as a double.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class DuplicateFileFinderProgressResponse : DefaultResponse
    {
        public double Progress { get; set; }
    }
}
