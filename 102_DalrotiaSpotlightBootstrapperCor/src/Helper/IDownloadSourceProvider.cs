/*
 * Returns the download source as a string.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public interface IDownloadSourceProvider
    {
        string GetDownloadSource();
    }
}
