/*
 * Callback that passes a large folder finder progress response to subscribers.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void LargeFolderFinderProgressEventHandler(LargeFolderFinderProgressResponse response);
}
