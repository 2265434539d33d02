/*
 * Small helpers for the starter: a switch test that ignores case, string values under a fixed HKLM
 * software key, and a relaunch of the entry assembly with -umh as the original user. Registry
 * reads return a default when the key or value is missing. Writes do nothing when the key does not
 * exist.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Common.Starter
{
    public static class Utils
    {
        /// <summary>
        /// Matches whole arguments only, ignoring case under the invariant culture: "-UMH" matches
        /// "-umh" but "-umh=1" does not. Every call logs its result.
        /// </summary>
        public static bool ParamExists(string[] args, string param)
        {
            bool res =
                args.Any(arg => arg.ToLower(System.Globalization.CultureInfo.InvariantCulture)
                    .Equals(param.ToLower(System.Globalization.CultureInfo.InvariantCulture)));
            Log.Verbose(LogModule.COMMON_STARTER, string.Format("Parameter {0} found: {1}",param,res));
            return res;
        }

        public static void SetRegistryValue(string key, string name, string value)
        {
            try
            {
                // Opens the key for writing without creating it, so a value is written only when
                // the key already exists; access errors are logged, not thrown.
                var regKey =
                    Registry.LocalMachine.OpenSubKey("SOFTWARE\\Dalrotia\\Speedup\\" + key, true);
                if (regKey != null)
                {
                    regKey.SetValue(name, value, RegistryValueKind.String);
                    regKey.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.ALL,
                    string.Format("Unable to set registry value {0}: {1}", name, ex.Message));
            }
        }

        public static void SetRegistryValueIfNotExists(string key, string name, string value)
        {
            // A stored empty string counts as missing, so it is overwritten just like an absent
            // value.
            if (GetRegistryValue(key, name, "").Equals(""))
            {
                SetRegistryValue(key, name, value);
            }
        }

        public static string GetRegistryValue(string key, string name, string defValue)
        {
            // Errors from OpenSubKey are not caught here and reach the caller; the finally only
            // makes sure an opened key is closed.
            RegistryKey regKey =
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\Dalrotia\\Speedup\\" + key, false);
            if (regKey != null)
            {
                try
                {
                    var val = regKey.GetValue(name);
                    if (val != null)
                    {
                        // Values that are not strings come back through ToString; example: a DWORD
                        // 5 becomes "5".
                        return val.ToString();
                    }
                }
                finally
                {
                    regKey.Close();
                }
            }

            return defValue;
        }

        public static void WriteUMH()
        {
            try
            {
                Log.Verbose(LogModule.COMMON_STARTER, "Writing UMH as original user");
                // A false return from the native call is ignored. Only an exception, such as a
                // missing DLL or entry point, leads to the fallback, which starts the process
                // directly in the current context.
                UserShell.ShellExecuteAsOriginalUser(Assembly.GetEntryAssembly().Location, "-umh", string.Empty, string.Empty, 0);
            }
            catch (Exception ex1)
            {
                Log.Warning(LogModule.ALL, "Cannot write UMH as original user: " + ex1.Message);
                try
                {
                    Process.Start(Assembly.GetEntryAssembly().Location, "-umh");
                }
                catch (Exception ex2)
                {
                    Log.Warning(LogModule.ALL, "Cannot write UMH as original user(2): " + ex2.Message);
                }
            }
        }
    }
}
