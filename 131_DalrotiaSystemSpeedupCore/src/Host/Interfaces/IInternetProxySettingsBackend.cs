/*
 * Declares a one-method contract that applies a proxy type, a server and a bypass list together.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    public interface IInternetProxySettingsBackend
    {
        void Update(uint proxyType, string proxyServer, string proxyBypass);
    }
}
