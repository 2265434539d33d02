/*
 * Abstracts host-name lookup into an array of IP addresses.
 */
using System.Net;

namespace Dalrotia.Core.Networking {
	public interface IDnsResolver {
		IPAddress[] GetIpAdresses(string hostName);
	}
}
