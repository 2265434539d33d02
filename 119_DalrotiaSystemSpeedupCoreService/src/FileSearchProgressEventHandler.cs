/*
 * Callback signature that delivers a file search load progress response to subscribers.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void FileSearchProgressEventHandler(FileSearchLoadProgressResponse response);
}
