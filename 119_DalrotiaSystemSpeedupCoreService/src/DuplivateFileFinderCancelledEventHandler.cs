/*
 * Callback signature for a duplicate finder cancellation, carrying only a DefaultResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void DuplivateFileFinderCancelledEventHandler(DefaultResponse response);
}
