/*
 * Hard-codes every IConfig setting: a loopback management address and port, plus relative paths to
 * the OpenVPN executable and profile.
 */
namespace Dalrotia.VpnService
{
    public class Config : IConfig
    {
        public string ManagementServer { get { return "127.0.0.1"; } }
        public int ManagementPort { get { return 23000; } }
        public string OpenVpnPath { get { return @"OpenVpn\openvpn.exe"; } }
        public string ConfigPath { get { return "dalrotiaVpnClient.ovpn"; } }
    }
}
