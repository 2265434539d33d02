/*
 * Keeps the host's settings as registry values under a fixed base key, in the machine or user hive
 * that Root selects, through the injected IRegistryBackend. SetValue and GetValue accept only a
 * non-blank key and a relative section with no ".." part, and build the path from root key name,
 * base key and section. SetValue raises ValueChanged after each successful write. ResetValues
 * deletes every non-essential subkey, reports each removed value as changed to empty, then has the
 * license service revalidate. Init starts a SettingsWatcher that calls OnSilentModeChange when the
 * silent-mode values change, and Dispose stops it.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	public class SettingsService : HostBaseService, ISettingsServiceHost, ISettingsService, IDisposable
    {
        private static readonly string OptimizerBaseKey = @"SOFTWARE\Dalrotia\Speedup";

        /// <summary>
        /// Matched case-insensitively by ResetValues; these subkeys survive a reset.
        /// </summary>
        private readonly List<string> _essentialSubKeys = new List<string>() { "General", "MyA" };

        /// <summary>
        /// Picks the hive in GetRootKey; for any value other than the two handled members
        /// GetRootKey returns null and the following .Name access throws.
        /// </summary>
        private SettingsServiceRoot _optimizerRoot;

        private SettingsWatcher _settingsWatcher;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        /// <summary>
        /// While SilentMode is 1, SilentModeOff 0 sets SilentModeTimeout to 4*60*60 = 14400 and
        /// SilentModeOff 1 sets it to 12*60*60 = 43200; any other SilentModeOff leaves it
        /// unchanged. Once SilentMode is no longer 1, an existing non-negative timeout is deleted.
        /// No try block wraps this, unlike the public methods.
        /// </summary>
        private void OnSilentModeChange(object sender, SettingChangeEventArgs settingChangeEventArgs)
        {
            var path = Path.Combine(GetRootKey().Name, OptimizerBaseKey, "UserInterface");

            if (RegistryBackend.ReadInteger(path, "SilentMode", 0) == 1)
            {
                switch (RegistryBackend.ReadInteger(path, "SilentModeOff", "0"))
                {
                    case 0:
                        RegistryBackend.SetValue(path, "SilentModeTimeout", 4 * 60 * 60, RegistryValueKind.DWord);
                        break;

                    case 1:
                        RegistryBackend.SetValue(path, "SilentModeTimeout", 12 * 60 * 60, RegistryValueKind.DWord);
                        break;
                }
            }
            else if (RegistryBackend.ReadInteger(path, "SilentModeTimeout", -1) >= 0)
            {
                RegistryBackend.DeleteValue(path, "SilentModeTimeout");
            }
        }

        /// <summary>
        /// Guards Path.Combine, which would drop the base key if handed a rooted section. Leading
        /// "\" or "/" and drive forms such as "C:x" are rejected, as is any ".." segment even with
        /// spaces around it, so "Power Profiles" passes but "A/ .. /B" does not.
        /// </summary>
        private static bool IsSectionBelowBaseKey(string section)
        {
            if (section.StartsWith("\\") || section.StartsWith("/") || (section.Length > 1 && section[1] == ':'))
            {
                return false;
            }

            return !section.Split('\\', '/').Any(part => part.Trim() == "..");
        }

        private RegistryKey GetRootKey()
        {
            switch (_optimizerRoot)
            {
                case SettingsServiceRoot.Local_Machine:
                    {
                        return Registry.LocalMachine;
                    }
                case SettingsServiceRoot.Current_User:
                    {
                        return Registry.CurrentUser;
                    }
                default:
                    break;
            }

            return null;
        }

		public DefaultResponse SetValue(SettingsSetArgs args)
		{
            var response = new DefaultResponse()
            {
                Response = EResponse.Success
            };

            // An empty but non-null Value passes this check and is written as an empty string.
            if (!string.IsNullOrWhiteSpace(args.Section) && IsSectionBelowBaseKey(args.Section) && !string.IsNullOrWhiteSpace(args.Key) && args.Value != null)
            {
                Log.Info(LogModule.Host_Services, $"SetValue {args.Section} {args.Key} {args.Value}");

                try
                {
                    var path = Path.Combine(GetRootKey().Name, OptimizerBaseKey, args.Section);

                    // Values that parse as an int are stored as DWORD ("30" gives 30, "-1" gives
                    // -1); everything else, including "", is stored as a string.
                    if (int.TryParse(args.Value, out int intValue))
                    {
                        RegistryBackend.SetValue(path, args.Key, intValue, RegistryValueKind.DWord);
                    }
                    else
                    {
                        RegistryBackend.SetValue(path, args.Key, args.Value, RegistryValueKind.String);
                    }

                    // Raised only after the write succeeded; a failed write returns Failure
                    // without notifying anyone.
                    ValueChanged?.Invoke(this, args);
                }
                catch (Exception x)
                {
                    Log.Info(LogModule.Host_Services, x.Message);
                    response.Response = EResponse.Failure;
                }
            }
            else
            {
                Log.Error(LogModule.Host_Services, "SetValue invalid args");
                response.Response = EResponse.Invalid_Args;
            }

            return response;
        }

        public SettingsGetResponse GetValue(SettingsGetArgs args)
        {
            // The default is filled in up front, so an exception below still yields the default
            // with Response Success, and invalid arguments also return the default, with
            // Invalid_Args.
            var response = new SettingsGetResponse()
            {
                Value = args.Default,
                Response = EResponse.Success
            };

            if (!string.IsNullOrWhiteSpace(args.Section) && IsSectionBelowBaseKey(args.Section) && !string.IsNullOrWhiteSpace(args.Key))
			{
                try
                {
                    var path = Path.Combine(GetRootKey().Name, OptimizerBaseKey, args.Section);

                    var value = RegistryBackend.GetValue(path, args.Key, args.Default);
                    response.Value = value != null ? value.ToString() : null;

                    // A blank stored value falls back to the default only when the default is
                    // numeric: with default "30" an empty value returns "30", with a non-numeric
                    // default the blank value is returned as read.
                    if (string.IsNullOrWhiteSpace(response.Value) && int.TryParse(args.Default, out int intDefault))
                    {
                        Log.Warning(LogModule.Host_Services, $"GetValue: Invalid value {response.Value}, using default instead {args.Default}");
                        // Return the default.
                        response.Value = args.Default;
                    }
                }
                catch (Exception x)
                {
                    Log.Info(LogModule.Host_Services, x.Message);
                }

                Log.Info(LogModule.Host_Services, $"GetValue {args.Section} {args.Key} {response.Value}");
			}
			else
            {
                response.Response = EResponse.Invalid_Args;

                Log.Error(LogModule.Host_Services, "GetValue invalid args");
			}

			return response;
		}

		/// <summary>
		/// ISettingsService's (the host's tasks ask by that name): the host's settings hold no connection to close.
		/// </summary>
		public DefaultResponse Disconnect()
		{
			return new DefaultResponse { Response = EResponse.Success };
		}

		/// <summary>
		/// For each subkey not on the essential list, every value name is recorded with an empty
		/// Value and the whole subkey is deleted. Listeners hear about the recorded values only
		/// after the loop, once per value and only when someone is subscribed, and the license
		/// check runs last. An exception returns Failure; subkeys deleted before it stay deleted
		/// and no notifications go out.
		/// </summary>
		public DefaultResponse ResetValues()
		{
			try
			{
                var defaultSettingsArgs = new List<SettingsSetArgs>();

                using (var subKeyNames = RegistryBackend.GetSubKeyNames(GetRootKey().Name, OptimizerBaseKey).GetEnumerator())
				{
                    while (subKeyNames.MoveNext())
                    {
                        var subKeyName = subKeyNames.Current;

                        if (_essentialSubKeys.Any(essentialSubKey => essentialSubKey.ToLowerInvariant().Equals(subKeyName.ToLowerInvariant())))
                        {
                            Log.Verbose(LogModule.Host_Services, $"Skipping subkey {subKeyName}");

                            continue;
                        }

                        var resetSubkeyName = Path.Combine(OptimizerBaseKey, subKeyName);

                        var valueNames = RegistryBackend.GetValueNames(GetRootKey().Name, resetSubkeyName);

                        defaultSettingsArgs.AddRange(valueNames.Select(valueName => new SettingsSetArgs
                        {
                            Section = subKeyName,
                            Key = valueName,
                            Value = string.Empty
                        }));

                        Log.Verbose(LogModule.Host_Services, $"Deleting subkey {subKeyName}");

                        RegistryBackend.DeleteKey(GetRootKey().Name, resetSubkeyName);
                    }
                }

                if (defaultSettingsArgs.Any() && ValueChanged != null)
				{
                    Log.Verbose(LogModule.Host_Services, "Notifying about values changed");

                    foreach (var defaultSettingsArg in defaultSettingsArgs)
					{
                        ValueChanged(this, defaultSettingsArg);
					}
                }

                Log.Verbose(LogModule.Host_Services, "Updating license");

                Container.Resolve<ILicenseServiceHost>().ValidateLicense(new ValidateLicenseArgs() { OnlyUserData = false });
            }
			catch (Exception x)
			{
                Log.Error(LogModule.Host_Services, $"Reset unknown error: {x.Message}");

                return new DefaultResponse { Response = EResponse.Failure };
			}

            return new DefaultResponse { Response = EResponse.Success };
        }

		public void Dispose()
		{
            // The null check covers Dispose being called when Init never ran or failed before
            // creating the watcher.
            _settingsWatcher?.Dispose();
		}

		public SettingsServiceRoot Root { get { return _optimizerRoot; } set { _optimizerRoot = value; } }

        public event SettingsValueChangedEventHandler ValueChanged;

		/// <summary>
		/// Both silent-mode values trigger the same handler, which evaluates both. A failure to
		/// start the watcher is only logged; Init still returns Success.
		/// </summary>
		public DefaultResponse Init()
		{
            try
			{
                _settingsWatcher = new SettingsWatcher();

                _settingsWatcher.AddSetting("UserInterface", "SilentMode", OnSilentModeChange, true);

                _settingsWatcher.AddSetting("UserInterface", "SilentModeOff", OnSilentModeChange, true);
            }
			catch (Exception x)
			{
                Log.Error(LogModule.Host_Database, $"Cannot start settings watcher: {x.Message}");
            }

            return new DefaultResponse { Response = EResponse.Success };
		}
	}
}
