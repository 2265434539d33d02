/*
 * Host link: Start returns a response, while Stop returns only a bool.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IHostCommunicationService
    {
        DefaultResponse Start(CommunicationStartArgs args);

        bool Stop();
    }

}
