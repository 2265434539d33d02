/*
 * Exposes which operation type is being tracked and whether the current run repeats it.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Tracking
{
    public interface ITrackingContext
    {
        void Initialize(OperationType operationType);

        bool IsRetry { get; }

        OperationType OperationType { get; }
    }
}
