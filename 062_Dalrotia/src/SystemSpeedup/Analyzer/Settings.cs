/*
 * Holds launcher plugin settings as unsigned 32-bit numbers keyed by SettingName. The static
 * constructor runs once, before first use, and loads each setting from the local machine registry
 * through ReadDword, falling back to a built-in default for each setting. Get then serves the
 * loaded value, and Set replaces it in memory only; nothing is written back to the registry.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    public enum SettingName
    {
        IgnoreSpeedupInstalled,
        MinAvailableSpace,
        NumberOfJunkFiles,
        NumberOfRegistryIssues,
        SizeOfJunkFiles,
        CheckDiskSpacePeriod,
        CheckJunkPeriod,
        LogEnabled,
        SoftwareCheckPeriod,
        SoftwareMinimumInterval,
        SoftwareWarmupDelay
    }

    public static class Settings
    {
        /// <summary>
        /// ReadDword fills {0} with either \WOW6432Node or an empty string, giving the 32-bit-view
        /// path or the native path.
        /// </summary>
        private const string SettingsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE{0}\Dalrotia\Speedup\LauncherPlugin";

        private static readonly Dictionary<SettingName, uint> _settings;
        private static readonly Dictionary<SettingName, uint> _settingsDefaults;

        /// <summary>
        /// The constructor puts every default key into _settings, so the defaults lookup is reached
        /// only for a value outside the enum, and that lookup then throws KeyNotFoundException.
        /// </summary>
        public static uint Get(SettingName index)
        {
            if (_settings.ContainsKey(index))
            {
                return _settings[index];
            }

            return _settingsDefaults[index];
        }

        public static void Set(SettingName index, uint value)
        {
            if (_settings.ContainsKey(index))
            {
                _settings[index] = value;
            }
            else
            {
                _settings.Add(index, value);
            }
        }

        static Settings()
        {
            _settings = new Dictionary<SettingName, uint>();
            _settingsDefaults = new Dictionary<SettingName, uint>
            {
                { SettingName.IgnoreSpeedupInstalled, 0 },
                { SettingName.MinAvailableSpace, 100 },
                { SettingName.NumberOfJunkFiles, 1000 },
                { SettingName.NumberOfRegistryIssues, 1000 },
                { SettingName.SizeOfJunkFiles, 500 },
                { SettingName.CheckDiskSpacePeriod, 3600000 },
                { SettingName.CheckJunkPeriod, 86400000 },
                { SettingName.LogEnabled, 0 },
                { SettingName.SoftwareCheckPeriod, 300000 },
                { SettingName.SoftwareWarmupDelay, 300000},
                { SettingName.SoftwareMinimumInterval, 86400 }
            };

            foreach (var settingDefault in _settingsDefaults)
            {
                // The enum member name is used as the registry value name, so renaming a
                // SettingName member changes which registry value is read.
                _settings.Add(settingDefault.Key, ReadDword(settingDefault.Key.ToString(), settingDefault.Value));
            }
        }
        private static uint ReadDword(string valueName, uint defaultValue)
        {
            // The WOW6432Node path is tried first. Registry.GetValue returns null only when the
            // key is missing, and then the loop moves on to the native path; when the key exists
            // but lacks the value it returns defaultValue, which is not null, so the loop stops
            // there with the default.
            var result = defaultValue;

            try
            {
                var listOfKeys = new List<string>();
                listOfKeys.Add(@"\WOW6432Node");
                listOfKeys.Add(@"");

                foreach (var key in listOfKeys)
                {
                    var value = Registry.GetValue(string.Format(SettingsKey,key), valueName, defaultValue);
                    if (value != null)
                    {
                        // A REG_DWORD arrives as a signed int, so a stored 0xFFFFFFFF comes back
                        // as -1; Convert.ToUInt32 then throws OverflowException, result keeps the
                        // default, and the catch below leads to that default being returned.
                        result = System.Convert.ToUInt32(value);
                        break;
                    }

                    
                }
                
            }
            catch (System.Exception)
            {
                // swallow all exceptions and defaults will be returned
            }

            return result;
        }
    }
}
