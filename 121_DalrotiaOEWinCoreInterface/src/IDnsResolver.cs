/*
 * Contract for resolving a host name to IP addresses or checking whether it resolves.
 */
using System.Net;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IDnsResolver
    {
        IPAddress[] GetIpAdresses(string hostName);

        bool CanBeResolved(string hostName);
    }
}
