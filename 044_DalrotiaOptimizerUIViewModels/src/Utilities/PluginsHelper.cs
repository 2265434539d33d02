/*
 * Finds and launches optional plugin executables whose paths are stored as values under one
 * registry key, each value named after its OptimizerPlugins member. Both methods apply the same
 * test: the value must exist, must not be blank and must point to an existing file.
 */
using System.IO;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;

namespace Dalrotia.Optimizer.UI.ViewModels.Utilities
{
    public static class PluginsHelper
    {
        private const string RegKeyName = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\Optimizer\Plugins";

        /// <summary>
        /// Returns true only when that test passes, so a registered path whose file has been
        /// removed counts as not installed.
        /// </summary>
        public static bool IsInstalled(OptimizerPlugins plugin)
        {
            if (RegistryHelper.ValueExists(RegKeyName, plugin.ToString()))
            {
                string path = RegistryHelper.ReadString(RegKeyName, plugin.ToString(), string.Empty);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing, and reports nothing, when the plugin fails the test.
        /// </summary>
        public static void Execute(OptimizerPlugins plugin, bool showUac)
        {
            if (RegistryHelper.ValueExists(RegKeyName, plugin.ToString()))
            {
                string path = RegistryHelper.ReadString(RegKeyName, plugin.ToString(), string.Empty);
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    if (showUac)
                    {
                        // With showUac, the launch goes through ProcessLauncher.StartAs, using the
                        // executable's folder as the working directory and a normal window.
                        // Otherwise Start is called with no arguments.
                        ProcessLauncher.StartAs(path, string.Empty, System.IO.Path.GetDirectoryName(path), System.Diagnostics.ProcessWindowStyle.Normal);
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
