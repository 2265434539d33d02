/*
 * Clean contract: start with a session and cleaners, then poll CleanerStatusResponse.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IMasterCleanerServiceBase
    {
        DefaultResponse StartClean(MasterCleanerStartCleanArgs args);
        CleanerStatusResponse GetStatus();
    }
}
