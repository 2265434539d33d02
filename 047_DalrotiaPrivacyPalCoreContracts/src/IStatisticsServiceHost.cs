/*
 * Host statistics contract adding SetLastDigitalTracesClean to the shared wave-score call.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IStatisticsServiceHost : IStatisticsServiceBase
    {
        DefaultResponse SetLastDigitalTracesClean();
    }
}
