/*
 * Declares product update operations: check, download into a temp directory, or download and
 * install with an integer silent flag.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces.BackendInterfaces
{
    public interface IProductUpdateBackend
    {
        int Check();
        int Download(string tempdir);
        int DownloadAndInstall(int verysilent);
    }
}
