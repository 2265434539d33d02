/*
 * Callback that passes a large file finder progress response to subscribers.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void LargeFileFinderProgressEventHandler(LargeFileFinderProgressResponse response);
}
