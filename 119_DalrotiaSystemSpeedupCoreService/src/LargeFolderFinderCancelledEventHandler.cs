/*
 * Callback for a large folder finder cancellation, carrying only a DefaultResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void LargeFolderFinderCancelledEventHandler(DefaultResponse response);
}
