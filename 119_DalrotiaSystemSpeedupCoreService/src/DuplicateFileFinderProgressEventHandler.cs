/*
 * Callback signature that hands a duplicate finder progress response to its subscriber.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void DuplicateFileFinderProgressEventHandler(DuplicateFileFinderProgressResponse response);
}
