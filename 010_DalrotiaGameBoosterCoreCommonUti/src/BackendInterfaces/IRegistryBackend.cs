// The registry access the game detection and start code go through (Core.BackendInterfaces is missing from the first commit).
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.BackendInterfaces
{
    /// <summary>Key names are full paths ("HKEY_LOCAL_MACHINE\..."); rootKeyName may be "" when subKeyName is one.
    /// isUserSpecific asks for the signed-in user's view of the key.</summary>
    public interface IRegistryBackend
    {
        bool KeyExists(string rootKeyName, string subKeyName, bool isUserSpecific = false);
        List<string> GetSubKeyNames(string rootKeyName, string subKeyName, bool isUserSpecific = false);
        List<string> GetValueNames(string rootKeyName, string subKeyName, bool isUserSpecific = false);
        object GetValue(string keyName, string valueName, object defaultValue, bool isUserSpecific = false);
    }
}
