/*
 * Generic start, cancel and status contract; its arguments derive from MasterServiceStartArgs, and
 * its statistics are typed by Tstatistics.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IMasterService<Targs, Tstatistics>
        where Targs : MasterServiceStartArgs
    {
        DefaultResponse Start(Targs args);

        DefaultResponse Cancel();

        MasterServiceStatusResponse<Tstatistics> GetStatus();
    }
}
