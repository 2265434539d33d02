/*
 * Host side communication: start from arguments, and stop, which returns a bool.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IHostCommunicationService
    {
        DefaultResponse Start(CommunicationStartArgs args);

        bool Stop();
    }
}
