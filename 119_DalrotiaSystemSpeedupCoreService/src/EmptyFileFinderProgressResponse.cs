/*
 * Carries the empty-file finder's progress as a double.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class EmptyFileFinderProgressResponse : DefaultResponse
    {
        public double Progress { get; set; }
    }
}
