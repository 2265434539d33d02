/*
 * Reads, writes and resets product settings kept as registry values, with one subkey per section
 * beneath a fixed product key. Root is read again on every call, so changing it redirects later
 * reads and writes to the other hive. Numeric text is written as DWord and other text as String,
 * and reads turn either kind back into text, so a value makes a SetValue/GetValue round trip as a
 * string. Bad arguments give INVALIDARGUMENTS. ResetValues and SetValue return UNKNOWNERROR on
 * failure, while GetValue only logs and still answers with the default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Microsoft.Win32;
using SettingsServiceRoot = Dalrotia.PrivacyPal.Core.Contracts.SettingsServiceRoot;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
    /// <summary>
    /// Stores and resets product settings under SOFTWARE\Dalrotia\PrivacyPal in the hive selected by
    /// Root, and raises ValueChanged for every value it writes or clears.
    /// </summary>
    public class HostSettingsService : HostBaseService, ISettingsServiceHost
    {
        /// <summary>
        /// Each section a caller names becomes a subkey below this path; for example, section
        /// General resolves to SOFTWARE\Dalrotia\PrivacyPal\General.
        /// </summary>
        private const string ProductBaseKey = @"SOFTWARE\Dalrotia\PrivacyPal";
        /// <summary>
        /// ResetValues keeps these sections. Its match ignores case, so a subkey named GENERAL or
        /// mya is kept too.
        /// </summary>
        private readonly List<string> _essentialSubKeys = new List<string> { "General", "MyA" };

        private SettingsServiceRoot _productRoot;

        /// <summary>
        /// Used by GetValue and ResetValues. Any Root value other than the two handled cases
        /// returns null.
        /// </summary>
        private RegistryKey GetRootKey()
        {
            switch (_productRoot)
            {
                case SettingsServiceRoot.CurrentMachine:
                    return Registry.LocalMachine;
                case SettingsServiceRoot.CurrentUser:
                    return Registry.CurrentUser;
            }
            return null;
        }

        /// <summary>
        /// Used by SetValue. Unlike GetRootKey, any other Root value falls back to the current-user
        /// hive instead of null.
        /// </summary>
        private RegistryHive GetRootHive()
        {
            switch (_productRoot)
            {
                case SettingsServiceRoot.CurrentMachine:
                    return RegistryHive.LocalMachine;
                case SettingsServiceRoot.CurrentUser:
                    return RegistryHive.CurrentUser;
            }
            return RegistryHive.CurrentUser;
        }

        #region ISettingsService Members

        public SettingsServiceRoot Root
        {
            get { return _productRoot; }
            set { _productRoot = value; }
        }

        public event SettingsValueChangedEventHandler ValueChanged;
       

        /// <summary>
        /// Starts from args.Default with SUCCESS and overwrites Value only when the section subkey
        /// and the value exist and the value is a DWord or String. A missing section, a missing
        /// value or another kind, such as binary, all yield the default with SUCCESS.
        /// </summary>
        public SettingsGetResponse GetValue(SettingsGetArgs args)
        {
            var response = new SettingsGetResponse
                               {
                                   Value = args.Default,
                                   Response = EResponse.SUCCESS
                               };

            if (!string.IsNullOrWhiteSpace(args.Section) &&
                !string.IsNullOrWhiteSpace(args.Key))
            {
                try
                {

                    using (RegistryKey key = GetRootKey().OpenSubKey(Path.Combine(ProductBaseKey, args.Section)))
                    {
                        if (key != null)
                        {
                            object keyValue = key.GetValue(args.Key);

                            if (keyValue != null)
                            {
                                RegistryValueKind valueKind = key.GetValueKind(args.Key);

                                if (valueKind == RegistryValueKind.DWord || valueKind == RegistryValueKind.String)
                                {
                                    // A DWord comes back as its decimal text; for example, a
                                    // stored 42 reads as "42".
                                    response.Value = keyValue.ToString();

                                    int intValue;
                                    // Blank text falls back to the default only when the default
                                    // parses as an int. Stored "" with default "1" gives "1",
                                    // while stored "" with default "abc" returns "".
                                    if (string.IsNullOrWhiteSpace(response.Value) &&
                                        int.TryParse(args.Default, out intValue))
                                    {
                                        Log.Warning(LogModule.SettingsService, "GetValue: Invalid value " + response.Value + ", using default instead " + args.Default);
                                        response.Value = args.Default;
                                    }
                                }
                            }

                            key.Close();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception, including one from opening the subkey, leaves Value at the
                    // default and Response at SUCCESS; only the log records it.
                    Log.Warning(LogModule.SettingsService, "Cannot get value: " + ex.Message);
                }

                Log.Info(LogModule.SettingsService, "GetValue " + args.Section + " " + args.Key + " " + response.Value, false);
            }
            else
            {
                // Value still carries args.Default here, because it was set before the argument
                // check.
                response.Response = EResponse.INVALIDARGUMENTS;
                Log.Error(LogModule.SettingsService, "GetValue invalid args");
            }

            return response;
        }


        /// <summary>
        /// Clears every non-essential section by deleting its subkey tree, then raises ValueChanged
        /// once for each deleted value, with an empty Value.
        /// </summary>
        public DefaultResponse ResetValues()
        {
            try
            {
                var resetValues = new List<SettingsSetArgs>();
                // CreateSubKey opens the product key or creates it if absent. A fresh hive
                // therefore yields no subkeys and nothing to notify.
                using (RegistryKey key = GetRootKey().CreateSubKey(ProductBaseKey))
                {
                    Log.Verbose(LogModule.SettingsService, "Resetting to default values");

                    string[] subKeyNames = key.GetSubKeyNames();
                    foreach (string subKeyName in subKeyNames)
                    {
                        if (_essentialSubKeys.Any(essentialSubKey =>
                            essentialSubKey.ToLowerInvariant().Equals(subKeyName.ToLowerInvariant())))
                        {
                            Log.Verbose(LogModule.SettingsService, "Skipping subkey " + subKeyName);
                            continue;
                        }

                        using (RegistryKey subKey = key.CreateSubKey(subKeyName))
                        {
                            // Only values sitting directly in the section are collected. Values in
                            // deeper subkeys are still removed by DeleteSubKeyTree below, but no
                            // notification is raised for them.
                            string[] valueNames = subKey.GetValueNames();
                            resetValues.AddRange(
                                valueNames.Select(valueName => new SettingsSetArgs
                                {
                                    Section = subKeyName,
                                    Key = valueName,
                                    Value = string.Empty
                                }));

                            subKey.Close();
                        }

                        Log.Verbose(LogModule.SettingsService, "Deleting subkey " + subKeyName);
                        // The false argument stops a subkey that has already gone from throwing.
                        key.DeleteSubKeyTree(subKeyName, false);
                    }
                }



                // Handlers run only after all deletions have succeeded and the key is released. An
                // exception midway leaves earlier subkeys deleted and sends no notifications at
                // all.
                if (resetValues.Any() && ValueChanged != null)
                {
                    Log.Verbose(LogModule.SettingsService, "Notifying about values changed");
                    foreach (var value in resetValues)
                    {
                        ValueChanged(this, value);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SettingsService, "Reset unknown error: " + ex.Message);
                return new DefaultResponse
                {
                    Response = EResponse.UNKNOWNERROR
                };
            }

            return new DefaultResponse
            {
                Response = EResponse.SUCCESS
            };

        }

        /// <summary>
        /// Rejects a blank section or key and a null Value. An empty or blank Value is accepted and
        /// stored as a String.
        /// </summary>
        public DefaultResponse SetValue(SettingsSetArgs args)
        {
            var response = new DefaultResponse
                               {
                                   Response = EResponse.SUCCESS
                               };

            if (!string.IsNullOrWhiteSpace(args.Section) &&
                !string.IsNullOrWhiteSpace(args.Key) &&
                args.Value != null)
            {
                Log.Info(LogModule.SettingsService, "SetValue " + args.Section + " " + args.Key + " " + args.Value, false);

                try
                {
                    // Opens the hive with the default registry view; CreateSubKey creates the
                    // section key if it is missing.
                    using (RegistryKey keyMachine = RegistryKey.OpenBaseKey(GetRootHive(), RegistryView.Default))
                    using (RegistryKey key = keyMachine.CreateSubKey(Path.Combine(ProductBaseKey, args.Section)))
                    {
                        if (key != null)
                        {
                            int intValue;
                            // Text that parses as an int is stored as a DWord: "42" becomes DWord
                            // 42 and "-1" becomes DWord -1. Text such as "abc" or "4.2" is stored
                            // as a String.
                            if (int.TryParse(args.Value, out intValue))
                            {
                                key.SetValue(args.Key, intValue, RegistryValueKind.DWord);
                            }
                            else
                            {
                                key.SetValue(args.Key, args.Value, RegistryValueKind.String);
                            }
                            key.Close();

                            // The event fires only after a successful write and passes the
                            // caller's args unchanged. A failed write raises nothing.
                            if (ValueChanged != null)
                            {
                                ValueChanged(this, args);
                            }
                        }

                        keyMachine.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.SettingsService, "Cannot set value:" + ex.Message);
                    response.Response = EResponse.UNKNOWNERROR;
                }
            }
            else
            {
                Log.Error(LogModule.SettingsService, "SetValue invalid args");
                response.Response = EResponse.INVALIDARGUMENTS;
            }

            return response;
        }

        #endregion

    }

}
