/*
 * Stores and reads the optimizer's settings in the registry under SOFTWARE\Dalrotia\Optimizer,
 * below either HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER as Root selects, with each section as a
 * subkey and each key as a value. SetValue, GetValue and ResetValues all build their paths through
 * GetRootKey, so Root must be set before they are called, and every registry access goes through
 * the injected RegistryBackend. SetValue and ResetValues raise ValueChanged for each value they
 * write or delete. The constructor registers OnSilentModeChange with a SettingsWatcher for the
 * UserInterface SilentMode and SilentModeOff values, and that handler keeps SilentModeTimeout in
 * step with them.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;
using System.Linq;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class SettingsService :  HostBaseService, ISettingsServiceHost
    {
        /// <summary>
        /// Relative path below the hive; Path.Combine joins it into full paths such as
        /// HKEY_CURRENT_USER\SOFTWARE\Dalrotia\Optimizer\UserInterface.
        /// </summary>
        private const string OptimizerBaseKey = @"SOFTWARE\Dalrotia\Optimizer";
        /// <summary>
        /// Unity fills both dependency properties after construction, so the constructor must not
        /// use them; ResetValues resolves the license service from this container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Every registry read, write and delete in this class goes through this backend, with key
        /// paths built from GetRootKey or passed beside its name.
        /// </summary>
        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        /// <summary>
        /// Selects the hive. GetRootKey reads it on every call, so changing it redirects all later
        /// reads and writes, including those made by the silent mode handler.
        /// </summary>
        private SettingsServiceRoot _optimizerRoot;
        private readonly SettingsWatcher _settingsWatcher;

        /// <summary>
        /// Subkeys that are not deleted when the settings are reset
        /// </summary>
        private readonly List<string> _essentialSubKeys = new List<string>
                                                          {
                                                              "General",
                                                              "MyA"
                                                          };

        public SettingsService()
        {
            // Setup failures are logged and swallowed, so construction still completes without a
            // working watcher.
            try
            {
                _settingsWatcher = new SettingsWatcher();
                // Both settings share one handler, so a change to either recomputes
                // SilentModeTimeout from the current values of both.
                _settingsWatcher.AddSetting("UserInterface", "SilentMode", OnSilentModeChange, true);
                _settingsWatcher.AddSetting("UserInterface", "SilentModeOff", OnSilentModeChange, true);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ExclusionService, "Cannot start settings watcher: " + e.Message);
            }
        }

        /// <summary>
        /// Ignores its arguments and rereads the registry: with SilentMode equal to 1 it sets
        /// SilentModeTimeout from SilentModeOff, and otherwise it removes SilentModeTimeout.
        /// </summary>
        private void OnSilentModeChange(object sender, SettingChangeEventArgs settingChangeEventArgs)
        {

            // The path is built at call time, so it follows whatever Root is current when the
            // handler runs.
            var uiKey = Path.Combine(GetRootKey().Name, OptimizerBaseKey, "UserInterface");
            if (RegistryBackend.ReadInteger(uiKey, "SilentMode", 0) == 1)
            {
                var silentModeOff = RegistryBackend.ReadInteger(uiKey, @"SilentModeOff", "0");
                // SilentModeOff 0 gives 240 * 60 = 14400 and 1 gives 720 * 60 = 43200; any other
                // value leaves SilentModeTimeout as it was.
                switch (silentModeOff)
                {
                    // default = 240
                    case 0: RegistryBackend.SetValue(uiKey, "SilentModeTimeout", 240 * 60); break;
                    // = 720
                    case 1: RegistryBackend.SetValue(uiKey, "SilentModeTimeout", 720 * 60); break;
                }
            }
            else
            {
                // The -1 default marks a missing value, so the delete runs only when
                // SilentModeTimeout exists and is non-negative.
                var silentModeTimeout = RegistryBackend.ReadInteger(uiKey, "SilentModeTimeout", -1);
                if (silentModeTimeout >= 0)
                {
                    RegistryBackend.DeleteValue(uiKey, "SilentModeTimeout");
                }
            }
        }

        /// <summary>
        /// Maps Root to the matching predefined hive; for any Root other than LocalMachine or
        /// CurrentUser it returns null.
        /// </summary>
        private RegistryKey GetRootKey()
        {
            switch (_optimizerRoot)
            {
                case SettingsServiceRoot.LocalMachine:
                    return Registry.LocalMachine;
                case SettingsServiceRoot.CurrentUser:
                    return Registry.CurrentUser;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Requires a non-blank Section and Key and a non-null Value, writes the value, then raises
        /// ValueChanged with the same args; the response is Success, InvalidArgument or
        /// InternalError.
        /// </summary>
        public DefaultResponse SetValue(SettingsSetArgs args)
        {
            var response = new DefaultResponse { Response = EResponse.Success };
            if (!string.IsNullOrWhiteSpace(args.Section) && !string.IsNullOrWhiteSpace(args.Key) &&
                args.Value != null)
            {
                Log.Info(LogModule.SettingsService, string.Format("SetValue {0} {1} {2}", args.Section, args.Key, args.Value));
                try
                {
                    var subKey = Path.Combine(GetRootKey().Name, OptimizerBaseKey, args.Section);
                    int intValue;
                    // Text that parses as int is stored as an integer, so "42" becomes 42, while
                    // "abc" or an empty string (which passes the null check) is stored as a string
                    // value.
                    if (int.TryParse(args.Value, out intValue))
                    {
                        RegistryBackend.SetValue(subKey, args.Key, intValue);
                    }
                    else
                    {
                        RegistryBackend.SetValue(subKey, args.Key, args.Value, RegistryValueKind.String);
                    }

                    // Invoke event delegates
                    if (ValueChanged != null)
                    {
                        // Handlers run synchronously after the write; an exception from one lands
                        // in the catch below and makes the response InternalError, although the
                        // value is already stored.
                        ValueChanged(this, args);
                    }
                }
                catch (Exception e)
                {
                    Log.Info(LogModule.SettingsService, e.Message);
                    response.Response = EResponse.InternalError;
                }
            }
            else
            {
                Log.Error(LogModule.SettingsService, "SetValue invalid args");
                response.Response = EResponse.InvalidArgument;
            }

            return response;
        }

        /// <summary>
        /// Response stays Success even when the read throws; Value then keeps whatever was assigned
        /// before the failure, starting with args.Default.
        /// </summary>
        public SettingsGetResponse GetValue(SettingsGetArgs args)
        {
            var response = new SettingsGetResponse { Value = args.Default, Response = EResponse.Success };
            if (!string.IsNullOrWhiteSpace(args.Section) && !string.IsNullOrWhiteSpace(args.Key))
            {
                try
                {
                    var subKey = Path.Combine(GetRootKey().Name, OptimizerBaseKey, args.Section);
                    var tempValue = RegistryBackend.GetValue(subKey, args.Key, args.Default);
                    // Whatever object the backend returns is turned into text with ToString; a
                    // null result leaves Value null.
                    response.Value = tempValue == null ? null : tempValue.ToString();

                    //Faulty config, take default
                    int intValue;
                    // The fallback applies only when the read gave null or blank text and Default
                    // parses as int: blank with Default "5" returns "5", while blank with Default
                    // "abc" returns the blank.
                    if (string.IsNullOrWhiteSpace(response.Value) && int.TryParse(args.Default, out intValue))
                    {
                        Log.Warning(LogModule.SettingsService, "GetValue: Invalid value " + response.Value +
                                   ", using default instead " + args.Default);
                        response.Value = args.Default;
                    }
                }
                catch (Exception e)
                {
                    Log.Info(LogModule.SettingsService, e.Message);
                }
                Log.Info(LogModule.SettingsService, string.Format("GetValue {0} {1} {2}", args.Section, args.Key, response.Value));
            }
            else
            {
                response.Response = EResponse.InvalidArgument;
                Log.Error(LogModule.SettingsService, "GetValue invalid args");
            }

            return response;
        }

        /// <summary>
        /// Deletes every subkey under the base key except the essential ones, then sends
        /// notifications and revalidates the license; any exception skips the remaining steps and
        /// yields InternalError.
        /// </summary>
        public DefaultResponse ResetValues()
        {
            try
            {
                var notificationList = new List<SettingsSetArgs>();

                var subKeyNames = RegistryBackend.GetSubKeyNames(GetRootKey().Name, OptimizerBaseKey);
                foreach(var subKeyName in subKeyNames)
                {
                    // The comparison ignores case, so a subkey named "general" is kept as well.
                    if (_essentialSubKeys.Any(essentialSubKey => essentialSubKey.ToLowerInvariant().Equals(subKeyName.ToLowerInvariant())))
                    {
                        Log.Verbose(LogModule.SettingsService, "Skipping subkey " + subKeyName);
                        continue;
                    }

                    // Unlike SetValue, this path is relative and the hive name is passed to the
                    // backend separately.
                    var subKeyFullPath = Path.Combine(OptimizerBaseKey, subKeyName);
                    var valueNames = RegistryBackend.GetValueNames(GetRootKey().Name, subKeyFullPath);
                    // Value names are collected before the subkey is deleted, since afterwards
                    // they are gone; each notification carries an empty Value.
                    notificationList.AddRange(valueNames.Select(valueName => new SettingsSetArgs
                    {
                        Section = subKeyName,
                        Key = valueName,
                        Value = string.Empty
                    }));

                    Log.Verbose(LogModule.SettingsService, "Deleting subkey " + subKeyName);
                    RegistryBackend.DeleteKey(GetRootKey().Name, subKeyFullPath);
                }

                // Notifications go out only after every deletion has finished, so an exception
                // partway through sends none, even for subkeys already deleted.
                if (notificationList.Any() && ValueChanged != null)
                {
                    Log.Verbose(LogModule.SettingsService, "Notifying about values changed");
                    foreach (var notification in notificationList)
                    {
                        ValueChanged(this, notification);
                    }
                }

                Log.Verbose(LogModule.SettingsService, "Updating license");
                // The license service is resolved only here; if resolving or validating throws,
                // the reset reports InternalError even though the subkeys are already deleted.
                Container.Resolve<ILicenseServiceHost>().ValidateLicense(new ValidateLicenseArgs { OnlyUserData = false });
            }
            catch (Exception e)
            {
                Log.Error(LogModule.SettingsService, "Reset unknown error: " + e.Message);
                return new DefaultResponse
                {
                    Response = EResponse.InternalError
                };
            }

            return new DefaultResponse
            {
                Response = EResponse.Success
            };

        }

        public void Dispose()
        {
            _settingsWatcher.Dispose();
        }

        /// <summary>
        /// Set this to LocalMachine or CurrentUser before any other call; the setter only switches
        /// the hive and neither moves existing settings nor notifies anyone.
        /// </summary>
        public SettingsServiceRoot Root
        {
            get
            {
                return _optimizerRoot;
            }
            set
            {
                _optimizerRoot = value;
            }
        }

        /// <summary>
        /// Raised synchronously, by SetValue once per successful write and by ResetValues once per
        /// deleted value.
        /// </summary>
        public event SettingsValueChangedEventHandler ValueChanged;
    }
}
