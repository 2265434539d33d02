/*
 * Looks up host addresses through System.Net.Dns and says whether a name resolves to a usable
 * address.
 */
using System;
using System.Net;

namespace Dalrotia.Core.Networking {
    public class DnsResolver : IDnsResolver {
        public IPAddress[] GetIpAdresses(string hostName) {
            try {
                return Dns.GetHostAddresses(hostName);
            }
            catch (Exception) {
                // Any lookup failure becomes a one-element array holding IPAddress.None, so
                // callers get an array instead of an exception.
                return new IPAddress[] { IPAddress.None };
            }
        }

        public bool CanBeResolved(string hostName) {
            IPAddress[] ipAdresses = GetIpAdresses(hostName);
            // Only the first address is checked; an empty array, None or Any all count as
            // unresolved.
            return ipAdresses.Length != 0
                && !ipAdresses[0].Equals(IPAddress.None)
                && !ipAdresses[0].Equals(IPAddress.Any);
        }
    }
}
