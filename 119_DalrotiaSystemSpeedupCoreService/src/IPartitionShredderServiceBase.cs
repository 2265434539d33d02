/*
 * Partition shredder contract: query physical disks, shred, cancel, and read the
 * PartitionShredderResponse status.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface.Response;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IPartitionShredderServiceBase
    {
        DefaultResponse QueryPhysicalDisks();

        DefaultResponse Shred(PartitionShredderArgs args);

        DefaultResponse Cancel();

        PartitionShredderResponse GetStatus();
    }
}
