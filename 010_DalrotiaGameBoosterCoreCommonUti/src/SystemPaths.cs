// Where the game launchers are installed (SystemPaths is missing from the first commit).
using Dalrotia.GameBooster.Core.BackendInterfaces;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public static class SystemPaths
    {
        /// <summary>Steam's folder: the user's SteamPath, else the machine's InstallPath; null when neither is set.</summary>
        public static string GetSteamPath(IRegistryBackend registry)
        {
            var path = registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null, true) as string;
            if (string.IsNullOrEmpty(path))
                path = registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Valve\Steam", "InstallPath", null) as string;
            return string.IsNullOrEmpty(path) ? null : path;
        }
    }
}
