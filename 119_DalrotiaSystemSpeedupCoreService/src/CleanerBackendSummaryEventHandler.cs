/*
 * Callback signature that delivers a cleaner backend summary along with its sender.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void CleanerBackendSummaryEventHandler(object sender, CleanerBackendSummary e);
}
