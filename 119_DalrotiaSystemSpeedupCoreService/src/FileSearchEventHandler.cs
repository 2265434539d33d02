/*
 * Callback signature that delivers a file search scan progress response to subscribers.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void FileSearchEventHandler(FileSearchScanProgressResponse response);
}
