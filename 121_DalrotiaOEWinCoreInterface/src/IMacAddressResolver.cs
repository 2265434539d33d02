/*
 * Declares a contract that turns a pair of local and remote IP strings into a MAC address string.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface IMacAddressResolver
    {
        string GetMacAddress(string localIp, string remoteIp);
    }
}
