/*
 * Contract for reading remote feature settings by id as booleans, strings or integer flags, with
 * caller-given fallbacks.
 */
namespace Dalrotia.VPN.Core.Win
{
    public interface IRemoteFeature
    {
        bool GetDefaultValue(string id, bool defaultValue = false);
        string GetDefaultValueAsString(string id, string defaultValue = "");
        bool IsActive(string id, bool defaultValue = false);
        int GetFlag(string id);
    }
}
