/*
 * Reads and writes settings as registry values under SpeedUpBaseKey, beneath the hive that Root
 * selects. SetValue stores whole numbers as DWORD and anything else as strings, then raises
 * ValueChanged. GetValue falls back to the caller's default. ResetValues deletes every section
 * that is not essential, raises ValueChanged once for each removed value, then revalidates the
 * license through Container. The constructor also watches the silent-mode values and keeps
 * SilentModeTimeout in step with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;

using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Microsoft.Practices.Unity;

using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class SettingsService : HostBaseService
    {
        /// <summary>
        /// ResetValues resolves the license service from this, so it must be set before a reset; if
        /// it is null, the reset reports NOTOK after the deletions have already happened.
        /// </summary>
        public IUnityContainer Container { get; set; }

        public SettingsService()
        {
            // Sections that ResetValues keeps, matched without regard to case.
            _essentialSubKeys = new List<string> { "General", "MyA" };

            // A watcher that fails to start is only logged; the service still works, just without
            // the silent-mode handling.
            try
            {
                _settingsWatcher = new SettingsWatcher();
                // Both values go to the same handler, which reads both values again, so it does
                // not matter which one changed.
                _settingsWatcher.AddSetting("UserInterface", "SilentMode", OnSilentModeChange, true);
                _settingsWatcher.AddSetting("UserInterface", "SilentModeOff", OnSilentModeChange, true);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SettingsWatcher, "Cannot start settings watcher: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses GlobalDefinitions.SpeedupRegKey directly instead of Root, so this path does not
        /// depend on the hive that Root selects.
        /// </summary>
        private void OnSilentModeChange(Object sender, SettingChangeEventArgs settingChangeEventArgs)
        {
            string keyPath = Path.Combine(GlobalDefinitions.SpeedupRegKey, "UserInterface");

            int silentMode = RegistryHelper.ReadInteger(keyPath, "SilentMode", 0);
            if (silentMode == 1)
            {
                int actionOnDurationOver = RegistryHelper.ReadInteger(keyPath, "SilentModeOff", "0");

                // SilentModeOff 0 sets the timeout to 14400 and 1 sets it to 43200; any other
                // value leaves the timeout as it is.
                switch (actionOnDurationOver)
                {
                    case 0:
                        // Set default timeout
                        Registry.SetValue(keyPath, "SilentModeTimeout", 14400, RegistryValueKind.DWord);
                        break;

                    case 1:
                        // Set duration on max
                        Registry.SetValue(keyPath, "SilentModeTimeout", 43200, RegistryValueKind.DWord);
                        break;
                }
            }
            else
            {
                // First time after the change, deletes the value
                int timeout = RegistryHelper.ReadInteger(keyPath, "SilentModeTimeout", -1);
                // The -1 default means the value is absent, so the delete happens only once; later
                // events with silent mode off do nothing.
                if (timeout >= 0)
                {
                    RegistryHelper.DeleteValue(keyPath, "SilentModeTimeout");
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown root; GetValue and ResetValues then throw inside their try
        /// blocks and take the catch path.
        /// </summary>
        private RegistryKey GetRootKey()
        {
            switch (_speedUpRoot)
            {
                case SettingsServiceRoot.HKLM:
                    return Registry.LocalMachine;

                case SettingsServiceRoot.HKCU:
                    return Registry.CurrentUser;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Unlike GetRootKey, an unknown root falls back to CurrentUser here.
        /// </summary>
        private RegistryHive GetRootHive()
        {
            switch (_speedUpRoot)
            {
                case SettingsServiceRoot.HKLM:
                    return RegistryHive.LocalMachine;

                case SettingsServiceRoot.HKCU:
                    return RegistryHive.CurrentUser;

                default:
                    return RegistryHive.CurrentUser;
            }
        }

        public DefaultResponse SetValue(SettingsSetArgs args)
        {
            DefaultResponse response = new DefaultResponse();
            response.Response = EResponse.OK;

            // Section and Key must not be blank, and Value must not be null; an empty Value is
            // accepted and stored as an empty string.
            if (!String.IsNullOrWhiteSpace(args.Section) && !String.IsNullOrWhiteSpace(args.Key) && args.Value != null)
            {
                Log.Info(LogModule.CoreHostService, "SetValue " + args.Section + " " + args.Key + " " + args.Value);
                try
                {
                    using (RegistryKey rootKey = RegistryKey.OpenBaseKey(GetRootHive(), RegistryView.Default))
                    {
                        // CreateSubKey creates the section when it does not exist yet.
                        using (RegistryKey subKey = rootKey.CreateSubKey(Path.Combine(SpeedUpBaseKey, args.Section)))
                        {
                            if (subKey != null)
                            {
                                int outValue = 0;
                                // int.TryParse allows surrounding whitespace and a sign: "42" and
                                // " -7 " are stored as DWORDs, while "4.5", "abc" and
                                // "99999999999" (too large for int) are stored as strings.
                                if (int.TryParse(args.Value, out outValue))
                                {
                                    subKey.SetValue(args.Key, outValue, RegistryValueKind.DWord);
                                }
                                else
                                {
                                    subKey.SetValue(args.Key, args.Value, RegistryValueKind.String);
                                }
                                subKey.Close();

                                // Raised only after the write succeeds, with the original args, so
                                // subscribers see Value as the caller's string.
                                if (ValueChanged != null)
                                {
                                    ValueChanged(this, args);
                                }
                            }
                        }
                        rootKey.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.Info(LogModule.CoreHostService, ex.Message);
                    // Any registry failure is logged at Info level and reported as NOTOK.
                    response.Response = EResponse.NOTOK;
                }
            }
            else
            {
                Log.Error(LogModule.CoreHostService, "SetValue invalid args");
                response.Response = EResponse.INVALIDPARAM;
            }

            return response;
        }

        public SettingsGetResponse GetValue(SettingsGetArgs args)
        {
            // The response starts with the default and OK, so a missing section, a missing value,
            // another value kind or an exception all return the default with OK.
            SettingsGetResponse response = new SettingsGetResponse() { Value = args.Default, Response = EResponse.OK };

            if (!String.IsNullOrWhiteSpace(args.Section) && !String.IsNullOrWhiteSpace(args.Key))
            {
                try
                {
                    using (RegistryKey subKey = GetRootKey().OpenSubKey(Path.Combine(SpeedUpBaseKey, args.Section)))
                    {
                        if (subKey != null)
                        {
                            object value = subKey.GetValue(args.Key);
                            if (value != null)
                            {
                                RegistryValueKind valueKind = subKey.GetValueKind(args.Key);
                                // Only String and DWord values are used; QWord, binary and
                                // multi-string values leave the default in place.
                                if (valueKind == RegistryValueKind.String || valueKind == RegistryValueKind.DWord)
                                {
                                    response.Value = value.ToString();
                                    // A blank stored string is replaced only when the default is
                                    // numeric: stored "" with default "5" gives "5", but with
                                    // default "abc" the blank "" is returned.
                                    if (String.IsNullOrWhiteSpace(response.Value) && int.TryParse(args.Default, out int outValue))
                                    {
                                        Log.Warning(LogModule.CoreHostService, "GetValue: Invalid value " + response.Value + ", using default instead " + args.Default);
                                        response.Value = args.Default;
                                    }
                                }
                            }
                            subKey.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Read errors are only logged; Response stays OK and Value keeps the default.
                    Log.Info(LogModule.CoreHostService, ex.Message);
                }
                Log.Info(LogModule.CoreHostService, "GetValue " + args.Section + " " + args.Key + " " + response.Value);
            }
            else
            {
                response.Response = EResponse.INVALIDPARAM;
                Log.Error(LogModule.CoreHostService, "GetValue invalid args");
            }
            return response;
        }

        /// <summary>
        /// Works in three stages: delete the sections that are not essential, notify for each
        /// removed value, then revalidate the license.
        /// </summary>
        public DefaultResponse ResetValues()
        {
            try
            {
                List<SettingsSetArgs> resetSettings = new List<SettingsSetArgs>();

                //
                // 1) Retrieve all subkeys info
                //
                using (RegistryKey speedUpRoot = GetRootKey().CreateSubKey(SpeedUpBaseKey))
                {
                    Log.Verbose(LogModule.CoreHostService, "Resetting to default values");
                    string[] subKeyNames = speedUpRoot.GetSubKeyNames();
                    foreach (var subKeyName in subKeyNames)
                    {
                        // Case-insensitive match, so a subkey named "general" or "MYA" is kept.
                        bool essentialData = _essentialSubKeys.Any(essentialSubKey => essentialSubKey.ToLowerInvariant().Equals(subKeyName.ToLowerInvariant()));
                        if (essentialData)
                        {
                            Log.Verbose(LogModule.CoreHostService, "Skipping subkey " + subKeyName);
                        }
                        else
                        {
                            using (RegistryKey subKey = speedUpRoot.CreateSubKey(subKeyName))
                            {
                                string[] valueNames = subKey.GetValueNames();
                                // Value names must be collected before the tree is deleted; only
                                // the section's direct values are collected, with Value set to an
                                // empty string to signal removal.
                                resetSettings.AddRange(valueNames.Select(valueName => new SettingsSetArgs { Section = subKeyName, Key = valueName, Value = String.Empty }));
                                subKey.Close();
                            }
                            Log.Verbose(LogModule.CoreHostService, "Deleting subkey " + subKeyName);
                            // The false argument keeps a subkey that has already gone from
                            // throwing.
                            speedUpRoot.DeleteSubKeyTree(subKeyName, false);
                        }
                    }
                }

                //
                // 2) Notify about values changed
                //
                if (resetSettings.Any())
                {
                    if (ValueChanged != null)
                    {
                        Log.Verbose(LogModule.CoreHostService, "Notifying about values changed");
                        foreach (var resetSetting in resetSettings)
                        {
                            ValueChanged(this, resetSetting);
                        }
                    }
                }

                //
                // 3) Revalidate license
                //
                Log.Verbose(LogModule.CoreHostService, "Updating license");
                // Revalidation runs even when nothing was deleted; if it fails, the result is
                // NOTOK, but the deletions are not undone.
                ILicenseServiceHost licenseService = Container.Resolve<ILicenseServiceHost>();
                licenseService.ValidateLicense(new ValidateLicenseArgs() { OnlyUserData = false });
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.CoreHostService, "Reset unknown error: " + ex.Message);
                return new DefaultResponse { Response = EResponse.NOTOK };
            }

            return new DefaultResponse { Response = EResponse.OK };
        }

        /// <summary>
        /// Selects the hive used by SetValue, GetValue and ResetValues.
        /// </summary>
        public SettingsServiceRoot Root
        {
            get { return _speedUpRoot; }
            set { _speedUpRoot = value; }
        }

        /// <summary>
        /// Raised by SetValue for each value written and by ResetValues for each value removed.
        /// </summary>
        public event SettingsValueChangedEventHandler ValueChanged;
    }
}
