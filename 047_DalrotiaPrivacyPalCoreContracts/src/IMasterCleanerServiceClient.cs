/*
 * Adds finish and progress events to the clean start-and-poll contract.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IMasterCleanerServiceClient : IMasterCleanerServiceBase
    {
        event CleanFinishedEventHandler OnCleanFinished;
        event CleanProgressEventHandler OnCleanProgress;
    }
}
