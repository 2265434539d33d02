/*
 * Callback signature for an empty-file finder cancellation, carrying only a DefaultResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void EmptyFileFinderCancelledEventHandler(DefaultResponse response);
}
