/*
 * Resolves host names through the system DNS and reports whether a name resolves. A failed lookup
 * returns a single IPAddress.None instead of throwing. CanBeResolved treats that, an empty result,
 * or IPAddress.Any as the first address as unresolvable.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IDnsResolver))]
    public class DnsResolver : IDnsResolver
    {
        public IPAddress[] GetIpAdresses(string hostName)
        {
            try 
            { 
                return Dns.GetHostAddresses(hostName); 
            }
            catch (Exception) 
            { 
                return new IPAddress[]{ IPAddress.None }; 
            }
        }

        public bool CanBeResolved(string hostName)
        {
            IPAddress[] addresses = GetIpAdresses(hostName);
            if (addresses.Length == 0 || addresses[0].Equals(IPAddress.None) || addresses[0].Equals(IPAddress.Any))
                return false;
            
            return true;
        }
    }
}
