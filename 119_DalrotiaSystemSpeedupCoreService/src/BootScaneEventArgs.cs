/*
 * Boot scan callbacks: progress with a status response, start, and a finish that reports
 * cancellation.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void BootScanProgressEventHandler(BootScanGetStatusResponse e);
    public delegate void BootScanStartedEventHandler();
    public delegate void BootScanFinishedEventHandler(bool cancelled);
}
