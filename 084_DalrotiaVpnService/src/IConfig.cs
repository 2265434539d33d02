/*
 * Read-only settings for a management endpoint and OpenVPN executable and profile paths.
 */
namespace Dalrotia.VpnService
{
    public interface IConfig
    {
        string ManagementServer { get; }
        int ManagementPort { get; }
        string OpenVpnPath { get; }
        string ConfigPath { get; }
    }
}
