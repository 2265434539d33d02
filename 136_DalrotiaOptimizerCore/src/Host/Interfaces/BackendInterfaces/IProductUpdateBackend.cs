/*
 * Contract for product updates with three operations, each reporting its outcome as a plain int.
 */
namespace Dalrotia.Optimizer.Core.Host.Interfaces.BackendInterfaces
{
    public interface IProductUpdateBackend
    {
        int                     Check();

        int                     Download( string tempdir );

        int                     DownloadAndInstall(int verysilent);
    }
}
