/*
 * Started, progress and finished events for partition shredding, plus OnDisks, which pairs with
 * the disk query in the shredder contract.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IPartitionShredderServiceEvents
    {
        event PartitionShredderStartedEventHandler OnStarted;

        event PartitionShredderProgressEventHandler OnProgress;

        event PartitionShredderFinishedEventHandler OnFinished;

        event PartitionShredderDisksEventHandler OnDisks;
    }
}
