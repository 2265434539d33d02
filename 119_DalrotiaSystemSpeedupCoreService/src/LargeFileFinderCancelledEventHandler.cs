/*
 * Callback for a large file finder cancellation, carrying only a DefaultResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void LargeFileFinderCancelledEventHandler(DefaultResponse response);
}
