/*
 * Contract with one Run call taking a session id.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootWatchServiceBase
    {
        DefaultResponse Run(int sessionId);
    }
}
