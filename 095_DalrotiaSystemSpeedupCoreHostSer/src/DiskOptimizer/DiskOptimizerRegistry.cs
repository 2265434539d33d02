/*
 * Static helpers that read and write values under HKEY_LOCAL_MACHINE and catch, log and turn any
 * exception into false or an empty string. ChangeValueTo checks for the value with IsKeyAvailable,
 * writes only when the stored value differs, and falls back to CreateKey when the value is
 * missing. GetValue turns ReadKey's text into a bool.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public static class DiskOptimizerRegistry
    {
        /// <summary>
        /// True only when the subkey opens and the named value exists; a missing key, a missing
        /// value or an access error gives false.
        /// </summary>
        public static bool IsKeyAvailable(string keypath, string keyname)
        {
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(keypath);
                if (key != null && key.GetValue(keyname) != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot check if registry key is available: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// CreateSubKey opens an existing path or creates it writable, so an existing value is
        /// overwritten; an int argument is stored as a DWORD.
        /// </summary>
        public static bool CreateKey(string keypath, string keyname, int value)
        {
            try
            {
                var key = Registry.LocalMachine.CreateSubKey(keypath);

                if (key != null)
                {
                    key.SetValue(keyname, value);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot create registry key with value (1): " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Same as the int overload, but the value is stored as a plain string.
        /// </summary>
        public static bool CreateKey(string keypath, string keyname, string value)
        {
            try
            {
                var key = Registry.LocalMachine.CreateSubKey(keypath);

                if (key != null)
                {
                    key.SetValue(keyname, value);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot create registry key with value (2): " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Environment variables are left unexpanded; a multi-string yields only its first element
        /// (an empty one throws and is caught), and other kinds use Convert.ToString, so DWORD 1
        /// becomes "1". Empty means missing, unreadable or stored empty.
        /// </summary>
        public static string ReadKey(string keypath, string keyname)
        {
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(keypath);
                if (key == null)
                    return string.Empty;
                var value = key.GetValue(keyname, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (value == null)
                    return string.Empty;
                if (value is string)
                    return value as string;
                if (value is string[])
                    return ((string[])value)[0];

                return Convert.ToString(value);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, "Cannot read registry keys value: " + ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// True only when a write actually happened: an equal stored value gives false, and a
        /// missing value is created.
        /// </summary>
        public static bool ChangeValueTo(string keypath, string keyname, int value)
        {
            if (IsKeyAvailable(keypath, keyname))
            {
                try
                {
                    var key = Registry.LocalMachine.OpenSubKey(keypath, true);
                    if (key == null)
                        return false;
                    // The cast throws for a value that is not a DWORD, such as a string; the catch
                    // then returns false.
                    var oldValue = (int)key.GetValue(keyname);
                    if (oldValue != value)
                    {
                        key.SetValue(keyname, value);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Core, "Cannot change registry keys value: " + ex.Message);
                }
                return false;
            }
            return CreateKey(keypath, keyname, value);
        }

        /// <summary>
        /// True only when a write happened; null is rejected before any registry access.
        /// </summary>
        public static bool ChangeValueTo(string keypath, string keyname, string value)
        {
            if (value == null)
            {
                return false;
            }

            if (IsKeyAvailable(keypath, keyname))
            {
                try
                {
                    var key = Registry.LocalMachine.OpenSubKey(keypath, true);
                    if (key == null)
                        return false;
                    // The MultiString test comes first so the short-circuit skips casting a
                    // string[] to string; a multi-string is always rewritten as a one-element
                    // array. Other non-string kinds make the cast throw, giving false.
                    if (key.GetValueKind(keyname) == RegistryValueKind.MultiString ||
                        (string)key.GetValue(keyname) != value)
                    {
                        if (key.GetValueKind(keyname) == RegistryValueKind.MultiString)
                        {
                            key.SetValue(keyname, new[] { value });
                        }
                        else
                        {
                            key.SetValue(keyname, value);
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Core, "Cannot change registry keys value: " + ex.Message);
                }
                return false;
            }
            return CreateKey(keypath, keyname, value);
        }

        /// <summary>
        /// Only "" and "0" count as false; any other text, including "false", is true. Example:
        /// DWORD 1 reads as "1", giving true.
        /// </summary>
        public static bool GetValue(string path, string keyname)
        {
            var val = ReadKey(path, keyname);

            return val != "" && val != "0";
        }

        /// <summary>
        /// A missing or empty value returns defaultValue instead of false.
        /// </summary>
        public static bool GetValue(string path, string keyname, bool defaultValue)
        {
            var val = ReadKey(path, keyname);

            if (string.IsNullOrEmpty(val))
            {
                return defaultValue;
            }

            return val != "" && val != "0";
        }

    }
}
