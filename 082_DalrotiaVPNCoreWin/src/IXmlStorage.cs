/*
 * Contract for a string store with set and get by key.
 */
namespace Dalrotia.VPN.Core.Win
{
    public interface IXmlStorage
    {
        void Set(string key, string value);
        string Get(string key);
    }
}
