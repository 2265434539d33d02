/*
 * Keeps registered registry settings in step with the registry and calls a handler whenever a
 * value changes. Each AddSetting call reads the current value under the optimizer registry key
 * plus its section and stores it in a SettingItem. It also starts one RegistryKeyWatcher for the
 * section the first time that section is seen. When a watcher fires, every item of that section is
 * read again, and only those whose value differs raise their own RegChanged event. Dispose stops
 * all watchers and clears both lists.
 */
using System;
using Dalrotia.Optimizer.Core.Services.Interface;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Core.Common.Library
{
    /// <summary>
    /// Holds one watched value and its cached last-known value; the cache is what later reads are
    /// compared against.
    /// </summary>
    class SettingItem
    {
        /// <summary>
        /// Section
        /// </summary>
        public string Section { get; set; }
        /// <summary>
        /// Key
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Value
        /// </summary>
        public object Value { get; set; }

        public event EventHandler<SettingChangeEventArgs> RegChanged;

        /// <summary>
        /// Raises RegChanged with a snapshot of section, key and the current cached value; with no
        /// subscriber nothing happens.
        /// </summary>
        public void NotifyChanged()
        {
            RegChanged?.Invoke(this, new SettingChangeEventArgs()
            {
                Section = Section,
                Key = Key,
                Value = Value
            });
        }
    }

    public class SettingChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Section
        /// </summary>
        public string Section { get; set; }
        /// <summary>
        /// Key
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Value
        /// </summary>
        public object Value { get; set; }
    }

    public class SettingsWatcher: IDisposable
    {
        /// <summary>
        /// Every registered setting, including duplicates of the same section and key; each
        /// duplicate is checked and notified on its own.
        /// </summary>
        private readonly List<SettingItem> _settings = new List<SettingItem>();
        /// <summary>
        /// One watcher per section name (case-sensitive key), so many settings in a section share a
        /// single registry notification.
        /// </summary>
        private readonly Dictionary<string, RegistryKeyWatcher> _watchers = new Dictionary<string, RegistryKeyWatcher>();

        /// <summary>
        /// Makes sure the section subkey exists, but only when the configured key path names
        /// HKEY_LOCAL_MACHINE; for any other hive it does nothing.
        /// </summary>
        private void CreateSettingSection(string section)
        {
            if (GlobalDefinitions.OptimizerRegKey.ToUpper().IndexOf("HKEY_LOCAL_MACHINE", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                // Registry.LocalMachine expects a path relative to the hive, so the hive prefix
                // and the WOW6432Node segment are removed from the upper-cased path.
                var regKey = GlobalDefinitions.OptimizerRegKey.ToUpper().Replace("HKEY_LOCAL_MACHINE\\",string.Empty);
                regKey = regKey.Replace("WOW6432NODE\\", string.Empty);

                var rk = Registry.LocalMachine.OpenSubKey(Path.Combine(regKey, section));
                // A missing subkey is created and closed at once; a failure to create it is logged
                // and not thrown.
                if (rk == null)
                {
                    // key does not exist -> create
                    try
                    {
                        rk = Registry.LocalMachine.CreateSubKey(Path.Combine(regKey, section));
                        rk?.Close();
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogModule.General, $"Cannot create not existing key ({Path.Combine(regKey, section)}) to watch: {e.Message}");
                    }
                }
                else
                {
                    rk.Close();
                }
            }
        }
        public void AddSetting(string section, string key, EventHandler<SettingChangeEventArgs> eventHandler, bool createSectionIfNotExists = false)
        {
            if (createSectionIfNotExists)
            {
                CreateSettingSection(section);
            }


            // Registry.GetValue needs the full path including the hive, unlike
            // CreateSettingSection; the initial value is null if the value or key is absent.
            var item = new SettingItem()
            {
                Section = section,
                Key     = key,
                Value   = Registry.GetValue(Path.Combine(GlobalDefinitions.OptimizerRegKey, section), key, null)
            };
            item.RegChanged += eventHandler;
            _settings.Add( item );

            // The closure captures this section and regKey, so each watcher only rereads the
            // settings of its own section.
            if ( !_watchers.ContainsKey( section ) )
            {
                var regKey = Path.Combine( GlobalDefinitions.OptimizerRegKey, section);
                var rw = new RegistryKeyWatcher( regKey, RegChangeNotifyFilter.NameAndLastSet );
                rw.RegChanged += (o, args) =>
                {
                    foreach ( var s in _settings )
                    {
                        if (s.Section.Equals(section))
                        {
                            // The cached value is passed as the default, so a value that was
                            // deleted reads back as the old value and raises no event.
                            var val = Registry.GetValue(regKey, s.Key, s.Value);
                            // A null read, which Registry.GetValue gives when the key itself is
                            // missing, is ignored; otherwise object Equals decides whether the
                            // value changed.
                            if (val != null && !val.Equals(s.Value))
                            {
                                // value changed
                                s.Value = val;
                                s.NotifyChanged();
                            }
                        }
                    }
                    
                };
                rw.Start();
                _watchers.Add( section, rw );
            }
        }
        
        /// <summary>
        /// Stops each watcher before clearing, so no callbacks walk the settings list after it is
        /// emptied.
        /// </summary>
        public void Dispose()
        {
            foreach ( var w in _watchers )
            {
                w.Value.Stop();
            }

            _watchers.Clear();
            _settings.Clear();
        }
    }
}
