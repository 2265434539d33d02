/*
 * Finds optimizer plugin executables through values named after each plugin under one machine-wide
 * registry key, and reports or launches them. A plugin counts only when the value exists, holds a
 * non-blank path and that file exists.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System.Diagnostics;
using System.IO;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public static class PluginsHelper
    {
        private static readonly string RegKeyName = "HKEY_LOCAL_MACHINE\\Software\\Dalrotia\\Speedup\\Plugins";

        public static bool IsInstalled(OptimizerPlugins plugin)
        {
            if (RegistryHelper.ValueExists(RegKeyName, plugin.ToString()))
            {
                var path = RegistryHelper.ReadString(RegKeyName, plugin.ToString(), string.Empty);
                return !string.IsNullOrWhiteSpace(path) && File.Exists(path);
            }

            return false;
        }

        public static void Execute(OptimizerPlugins plugin, bool showUac)
        {
            if (RegistryHelper.ValueExists(RegKeyName, plugin.ToString()))
            {
                var path = RegistryHelper.ReadString(RegKeyName, plugin.ToString(), string.Empty);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    // With showUac the plugin starts through StartAs with its own folder as
                    // working directory; otherwise it starts plainly. Neither passes arguments. A
                    // missing value or file does nothing and raises no error.
                    if (showUac)
                    {
                        ProcessLauncher.StartAs(path, string.Empty, Path.GetDirectoryName(path), ProcessWindowStyle.Normal);
                    }
                    else
                    {
                        ProcessLauncher.Start(path, string.Empty);
                    }
                }
            }
        }
    }
}
