/*
 * Wraps the native registry calls inherited from NativeRegistry behind full key paths such as
 * "HKEY_LOCAL_MACHINE\Software\App". Each public operation parses the path into a hive and subkey
 * with ParseKeyName, opens or creates a native handle, does its work and disposes the handle.
 * Exceptions are logged and turned into false, the caller's default value or a silent return, so
 * callers never see them. Typed reads all go through Read<T>, and typed writes go through the
 * private Write helper with a delegate that sets the value. The logger is the only state the class
 * holds.
 */
using System;
using System.Globalization;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry.Native;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry
{
    /// <summary>
    /// Exported to the DryIoc attribute-based container as the IRegistry implementation.
    /// </summary>
    [ExportEx(typeof(IRegistry))]
    public class Registry : NativeRegistry, IRegistry
    {
        private readonly ILogger _logger;

        public Registry(ILogger<Registry> logger)
        {
            _logger = logger;
        }


        public string Read(string keyName, string valueName, string defaultValue, RegistryView view = RegistryView.Default)
        {
            return Read<string>(keyName, valueName, defaultValue, view);
        }

        /// <summary>
        /// Booleans are stored as the strings "true" or "false" by Write(bool). Convert.ChangeType
        /// parses them back without regard to case, and any text that does not parse falls back to
        /// defaultValue inside Read&lt;T&gt;.
        /// </summary>
        public bool Read(string keyName, string valueName, bool defaultValue, RegistryView view = RegistryView.Default)
        {
            return Read<bool>(keyName, valueName, defaultValue, view);
        }

        /// <summary>
        /// A DWORD value converts directly, and a string value such as "42" is parsed. A
        /// non-numeric string throws inside Read&lt;T&gt;, which returns defaultValue.
        /// </summary>
        public int Read(string keyName, string valueName, int defaultValue, RegistryView view = RegistryView.Default)
        {
            return Read<int>(keyName, valueName, defaultValue, view);
        }

        /// <summary>
        /// A missing key yields a null handle, so the value check is skipped and false is returned.
        /// A malformed path or an unsupported hive is caught and also gives false.
        /// </summary>
        public bool Exists(string keyName, string valueName, RegistryView view = RegistryView.Default)
        {
            try
            {
                RegistryHive hive;
                string subKeyName;
                ParseKeyName(keyName, out hive, out subKeyName);

                using (SafeRegistryHandle baseKeyHandle = OpenSubKey(hive, view, subKeyName, AccessPermissions.Read))
                {
                    return (baseKeyHandle != null) && Exists(baseKeyHandle, valueName);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error checking value {valueName} existence from registry key {keyName}");
            }

            return false;
        }

        /// <summary>
        /// Tests only whether the subkey can be opened for reading, not whether it holds any
        /// values.
        /// </summary>
        public bool Exists(string keyName, RegistryView view = RegistryView.Default)
        {
            try
            {
                RegistryHive hive;
                string subKeyName;
                ParseKeyName(keyName, out hive, out subKeyName);

                return Exists(hive, view, subKeyName);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error checking existence of registry key {keyName}");
                return false;
            }
        }

        public bool Write(string keyName, string valueName, string value, RegistryView view = RegistryView.Default)
        {
            var errorMessage = $"Error writing string value {valueName} to registry key {keyName}";
            // The lambda captures valueName and value so the shared helper can run it on whichever
            // handle it obtains.
            return Write(keyName, view, key => SetStringValue(key, valueName, value), errorMessage);
        }

        public bool Write(string keyName, string valueName, int value, RegistryView view = RegistryView.Default)
        {
            var errorMessage = $"Error writing integer value {valueName} to registry key {keyName}";
            return Write(keyName, view, key => SetInt32Value(key, valueName, value), errorMessage);
        }

        public bool Write(string keyName, string valueName, bool value, RegistryView view = RegistryView.Default)
        {
            // bool.ToString() gives "True" or "False", so lowercasing stores "true" or "false".
            // The Read(bool) overload parses these back.
            var boolAsString = value.ToString().ToLowerInvariant();

            var errorMessage = $"Error writing boolean value {valueName} to registry key {keyName}";
            return Write(keyName, view, key => SetStringValue(key, valueName, boolAsString), errorMessage);
        }

        public bool Delete(string keyName, string valueName, RegistryView view = RegistryView.Default)
        {
            try
            {
                RegistryHive hive;
                string subKeyName;

                ParseKeyName(keyName, out hive, out subKeyName);

                // Any Win32 result other than ERROR_SUCCESS, including a value that does not
                // exist, returns false without a log entry.
                return DeleteValue(hive, view, subKeyName, valueName) == Win32Error.ERROR_SUCCESS;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error deleting value {valueName} from registry key {keyName}");
                return false;
            }
        }

        /// <summary>
        /// Uses the default view. As with the three-argument overload, failures are only logged and
        /// never reported to the caller.
        /// </summary>
        public void DeleteKey(string keyName, string subKeyToDelete)
        {
            DeleteKey(keyName, subKeyToDelete, RegistryView.Default);
        }

        public void DeleteKey(string keyName, string subKeyToDelete, RegistryView view)
        {
            try
            {
                RegistryHive hive;
                string subKeyName;

                ParseKeyName(keyName, out hive, out subKeyName);
                // subKeyToDelete is relative to the key parsed from keyName, not a full path.
                DeleteKey(hive, view, subKeyName, subKeyToDelete);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error deleting registry key {subKeyToDelete} from {keyName}");
            }
        }

        public void ProtectKey(string keyName, RegistryView view = RegistryView.Default)
        {
            try
            {
                RegistryHive hive;
                string subKeyName;
                ParseKeyName(keyName, out hive, out subKeyName);

                // A non-success code is logged but not returned, so callers cannot detect that
                // protection failed.
                var result = ProtectKey(hive, view, subKeyName);
                if (result != Win32Error.ERROR_SUCCESS)
                {
                    _logger.Error($"Protecting registry key {keyName} failed with error code {result}");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error protecting registry key {keyName}");
            }
        }

        public bool CreateProtectedKey(string keyName, RegistryView view = RegistryView.Default)
        {
            try
            {
                RegistryHive hive;
                string subKeyName;

                ParseKeyName(keyName, out hive, out subKeyName);

                // The handle is disposed right away. The method only reports whether the protected
                // key could be created or opened for read-write access.
                using (SafeRegistryHandle key = CreateProtectedKey(hive, view, AccessPermissions.ReadWrite, subKeyName))
                {
                    if (key == null)
                    {
                        _logger.Error($"Cannot create protected registry key {keyName}");
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error creating protected registry key {keyName}");
                return false;
            }
        }

        bool Exists(RegistryHive hive, RegistryView view, string subKeyName)
        {
            using (SafeRegistryHandle key = OpenSubKey(hive, view, subKeyName, AccessPermissions.Read))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Steps run in this order: a key that cannot be opened returns the default at debug level;
        /// otherwise GetValue is given the default too, a null raw value returns the default, and
        /// anything else is converted to T. For example, an int read of a string "7" returns 7,
        /// while "abc" throws FormatException, which is logged, and the default is returned.
        /// </summary>
        T Read<T>(string keyName, string valueName, T defaultValue, RegistryView view)
        {
            try
            {
                RegistryHive hive;
                string subKeyName;
                ParseKeyName(keyName, out hive, out subKeyName);

                using (SafeRegistryHandle key = OpenSubKey(hive, view, subKeyName, AccessPermissions.Read))
                {
                    if (key == null)
                    {
                        _logger.Debug($"Cannot locate registry key {keyName}. Returning default value {defaultValue?.ToString() ?? "<null>"}");
                        return defaultValue;
                    }

                    var rawValue = GetValue(key, valueName, defaultValue);
                    if (rawValue == null)
                    {
                        return defaultValue;
                    }

                    return (T)Convert.ChangeType(rawValue, typeof(T));
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error reading value {valueName} from registry key {keyName}");
                return defaultValue;
            }
        }

        /// <summary>
        /// errorMessage is used only when an exception is thrown. A handle that cannot be obtained
        /// is logged at debug level, and a failing Win32 code gets its own message that includes
        /// the code.
        /// </summary>
        bool Write(string keyName, RegistryView view, Func<SafeRegistryHandle, Win32Error> writeValue, string errorMessage)
        {
            try
            {
                RegistryHive hive;
                string subKeyName;

                ParseKeyName(keyName, out hive, out subKeyName);

                // Requests read-write access through CreateKey rather than OpenSubKey, so writing
                // does not depend on the key already being present.
                using (SafeRegistryHandle key = CreateKey(hive, view, AccessPermissions.ReadWrite, subKeyName))
                {
                    if (key == null)
                    {
                        _logger.Debug($"Cannot create registry key {keyName}");
                        return false;
                    }

                    var result = writeValue(key);
                    if (result != Win32Error.ERROR_SUCCESS)
                    {
                        _logger.Error($"Writing registry key {keyName} failed with error code {result}");
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, errorMessage);
            }

            return false;
        }

        /// <summary>
        /// The exceptions raised here, for a null path or an unknown hive, surface in each caller's
        /// catch block, which logs them and reports failure.
        /// </summary>
        static void ParseKeyName(string keyName, out RegistryHive hive, out string subKeyName)
        {
            Guard.NotNull(keyName, nameof(keyName));

            string baseKeyName;
            // Only the hive part is upper-cased. The subkey keeps its original case.
            SplitKey(keyName, out baseKeyName, out subKeyName);

            hive = ToRegistryHive(baseKeyName);
        }

        static void SplitKey(string keyName, out string baseKey, out string subKeyName)
        {
            // For "HKEY_CURRENT_USER\Software\App", the first backslash is at 17. That gives the
            // base key "HKEY_CURRENT_USER" and the subkey "Software\App".
            int i = keyName.IndexOf('\\');
            baseKey = i == -1
                ? keyName.ToUpper(CultureInfo.InvariantCulture)
                : keyName.Substring(0, i).ToUpper(CultureInfo.InvariantCulture);

            // With no backslash, as in "HKEY_USERS", the subkey is empty and the hive root itself
            // is addressed. A trailing backslash, as in "HKEY_USERS\", gives Substring(11, 0),
            // which is also empty.
            subKeyName = (i == -1 || i == keyName.Length) ? String.Empty : keyName.Substring(i + 1, keyName.Length - i - 1);
        }

        /// <summary>
        /// Only the full hive names are recognised, matched after upper-casing, so
        /// "hkey_local_machine" works. Abbreviations such as "HKLM" throw ArgumentException.
        /// </summary>
        static RegistryHive ToRegistryHive(string hive)
        {
            switch (hive)
            {
                case "HKEY_CLASSES_ROOT":
                    return RegistryHive.ClassesRoot;
                case "HKEY_CURRENT_USER":
                    return RegistryHive.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return RegistryHive.LocalMachine;
                case "HKEY_USERS":
                    return RegistryHive.Users;
                case "HKEY_PERFORMANCE_DATA":
                    return RegistryHive.PerformanceData;
                case "HKEY_CURRENT_CONFIG":
                    return RegistryHive.CurrentConfig;
                case "HKEY_DYN_DATA":
                    return RegistryHive.DynData;
                default:
                    throw new ArgumentException($"Registry hive {hive} is not supported.");
            }
        }
    }
}
