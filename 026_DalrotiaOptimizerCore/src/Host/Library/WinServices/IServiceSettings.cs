/*
 * Answers, per profile name, whether a named service may stop.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IServiceSettings
    {
        bool CanStopService(string profileName, string ServiceName);
    }
}
