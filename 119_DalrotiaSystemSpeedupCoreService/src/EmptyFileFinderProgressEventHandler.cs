/*
 * Callback signature that passes an empty-file finder progress response to subscribers.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void EmptyFileFinderProgressEventHandler(EmptyFileFinderProgressResponse response);
}
