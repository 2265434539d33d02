/*
 * Boost option that applies ping settings and restores them.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface INetworkService : IBoostable
    {
        DefaultResponse ImprovePing();
        DefaultResponse RestorePingSettings();
    }
}
