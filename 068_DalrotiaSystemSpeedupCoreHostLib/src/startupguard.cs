/*
 * Collects startup entries reported through the boot optimizer's analysis callbacks. It either
 * rebuilds the guarded list or, in compare mode, finds how entries changed against it.
 * OnInitialize resets state and starts the optimizer, OnNewItem runs for each reported entry, and
 * OnDeinitialize finishes the run; SessionId and BootOptimizer must be set first. A normal run
 * carries Managed flags and other users' entries over from the previous list. A compare run
 * records only changes that are not judged positive, and a first run also gathers entries for
 * ScheduledStartup.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Library
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using Microsoft.Win32;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;

    #region Public Classes

    /// <summary>
    /// Class which tracks startup items for the system and user scopes.
    /// </summary>
    public partial class StartupGuard : SpeedupInterface.IBootOptimizerAnalyzeCallback
    {
        #region Constants
        /// <summary>
        /// Chooses the role of the next analysis run: false rebuilds _startupList, while true
        /// compares reported entries against it without replacing it.
        /// </summary>
        public bool CompareMode { get; set; }
        /// <summary>
        /// Keyed by MakeKey. It is replaced by a new dictionary on each non-compare OnInitialize
        /// and is also the object OnNewItem locks on.
        /// </summary>
        private Dictionary<string, StartupItem> _startupList = new Dictionary<string, StartupItem>(); //Behold all startup items, arranged by user and source
        /// <summary>
        /// Filled only in compare mode, with at most one entry per key, and cleared when each
        /// compare run starts.
        /// </summary>
        private readonly Dictionary<string, StartupItem> _changes = new Dictionary<string, StartupItem>(); //Container with changes
        /// <summary>
        /// Keys reported so far in the current compare run, used to spot an entry that is reported
        /// twice.
        /// </summary>
        private readonly List<string> _keys = new List<string>();
        /// <summary>
        /// Holds the previous list during a non-compare run so Managed flags and other users'
        /// entries can be carried over; it is emptied in OnDeinitialize.
        /// </summary>
        private Dictionary<string, StartupItem> _startupListOld; //Changed items from last sesstion
        /// <summary>
        /// True when the previous list had entries. In that case Managed is copied from it instead
        /// of being probed with IsManaged.
        /// </summary>
        private bool _dbDataExists;
        private readonly String _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, SettingsSections.BootOptimizer);
        private UserModeHelper _umh;

        /// <summary>
        /// Bit 3 (value 8) of an item's registry attributes marks a WOW64 autorun entry.
        /// </summary>
        private const UInt32 AttrWow64 = (1 << 3);

        // This stuff is used for scheduled tasks
        private bool _updateScheduledStartup;
        /// <summary>
        /// Entries for ScheduledStartup.Update; this list exists only while _updateScheduledStartup
        /// is true.
        /// </summary>
        private List<StartupItem> _scheduledStartupList;
        #endregion

        #region Properties
        /// <summary>
        /// Setting the session creates the helper that supplies the user name and environment
        /// values. It must be set before user-scoped items are processed or a non-compare run is
        /// finished.
        /// </summary>
        public int SessionId { set { _umh = new UserModeHelper(value); } }

        /// <summary>
        /// When true, managed entries are never reported as changes, and repeated keys don't lead
        /// to RemoveDuplicates.
        /// </summary>
        public bool AreOptimizedGuarded { get; set; }

        public IBootOptimizerBackend BootOptimizer { get; set; }

        public Dictionary<String, StartupItem> StartupList
        {
            get
            {
                return _startupList;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns a new list, so callers can't change _changes through it.
        /// </summary>
        public List<StartupItem> GetChanges()
        {
            return _changes.Select(item => item.Value).ToList();
        }

        public void OnInitialize()
        {
            if (CompareMode == true)
            {
                _changes.Clear();
                _keys.Clear();
            }
            else
            {
                // The old list is kept by reference and an empty dictionary takes its place.
                // Entries not reported in this run therefore drop out of the guarded list unless
                // OnDeinitialize carries them over.
                _startupListOld = _startupList;
                _startupList = new Dictionary<string, StartupItem>();
                _dbDataExists = _startupListOld.Any();
                // The scheduled list is built only while the registry value is missing.
                // OnDeinitialize writes that value, so later runs skip this step.
                _updateScheduledStartup = !RegistryHelper.ValueExists(_bootOptimizerRegKey, BootOptimizerKeys.ScheduledStartup);
                if (_updateScheduledStartup)
                {
                    _scheduledStartupList = new List<StartupItem>();
                    // Two of the application's own executables are put in the list ahead of any
                    // reported entries.
                    _scheduledStartupList.Add(new StartupItem()
                    {
                        State = StartupState.Enabled,
                        Type = EntryType.Startup,
                        Name = "TestScheduler",
                        Location = String.Format("\"{0}\" -umh -stest", Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.SystemSpeedup.Core.Common.Starter.exe"))
                    });
                    _scheduledStartupList.Add(new StartupItem()
                    {
                        State = StartupState.Enabled,
                        Type = EntryType.Startup,
                        Name = "SpeedupSysTray",
                        Location = String.Format("\"{0}\"", Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.SystemSpeedup.UI.Systray.exe"))
                    });
                }
            }
            BootOptimizer.StartOptimize("");
        }

        public void OnDeinitialize()
        {
            BootOptimizer.FinishOptimize();
            if (CompareMode == false)
            {
                // Entries stored for a user other than the session user are copied into the new
                // list unless this run already reported the same key. Entries with an empty User
                // are not carried over.
                String username = _umh.GetEnvironmentVar("username");
                var itemsForOtherUsers = _startupListOld.Where(item => string.IsNullOrEmpty(item.Value.User) == false && username.Equals(item.Value.User) == false);

                foreach (var item in itemsForOtherUsers)
                {
                    if (_startupList.ContainsKey(item.Key) == false)
                    {
                        _startupList.Add(item.Key, item.Value);
                    }
                }

                // Only the old dictionary is emptied, since _startupList now refers to the new
                // one.
                _startupListOld.Clear();
                if (_updateScheduledStartup)
                {
                    // The DWORD holds 1 if ScheduledStartup.Update returned true and 0 otherwise.
                    // Either way the value now exists, so later runs don't rebuild the list.
                    int res = (ScheduledStartup.Update(_scheduledStartupList)) ? 1 : 0;
                    Registry.SetValue(_bootOptimizerRegKey, BootOptimizerKeys.ScheduledStartup, res, Microsoft.Win32.RegistryValueKind.DWord);
                    _scheduledStartupList.Clear();
                    _updateScheduledStartup = false;
                }
            }
        }
        
        /// <summary>
        /// Example: Name "Foo", TypeStr "AutorunAll wow64" and an empty User give "Foo-AutorunAll
        /// wow64-". Items that differ only in WOW64 or in user therefore get separate keys.
        /// </summary>
        public static String MakeKey(StartupItem item)
        {
            string[] args = new string[] { item.Name, item.TypeStr, item.User };
            return String.Join("-", args);
        }

        /// <summary>
        /// Only the Startup type is split by registry root, and every other type becomes Service. A
        /// regRoot that no case matches leaves Type and TypeStr as they were. User-scoped roots
        /// also record the session user's name, which then becomes part of the key.
        /// </summary>
        public void UpdateType(ref StartupItem startupItem, int type, int regRoot, int regAttributes)
        {
            var startupType = (EntryType)type;
            if (startupType == EntryType.Startup)
            {
                switch (regRoot)
                {
                    case (int)RegRoot.StartupFolderAll:
                        {
                            startupItem.Type = EntryType.StartupAll;
                            startupItem.TypeStr = EntryType.StartupAll.ToString();
                            break;
                        }
                    case (int)RegRoot.StartupFolderCurrent:
                        {
                            startupItem.Type = EntryType.StartupCurrent;
                            startupItem.TypeStr = EntryType.StartupCurrent.ToString();
                            startupItem.User = _umh.GetEnvironmentVar("username");
                            break;
                        }
                    case (int)RegRoot.HkeyLocalMachine:
                        {
                            startupItem.Type = EntryType.AutorunAll;
                            startupItem.TypeStr = EntryType.AutorunAll.ToString();

                            // Example: attributes 9 include bit value 8, so TypeStr becomes
                            // "AutorunAll wow64".
                            startupItem.Wow64 = ((regAttributes & AttrWow64) > 0);
                            if (startupItem.Wow64)
                            {
                                startupItem.TypeStr += " wow64";
                            }
                            break;
                        }
                    // Both roots are treated as the current user's autorun.
                    case (int)RegRoot.HkeyUsers:
                    case (int)RegRoot.HkeyCurrentUser:
                        {
                            startupItem.Type = EntryType.AutorunCurrent;
                            startupItem.TypeStr = EntryType.AutorunCurrent.ToString(); ;
                            startupItem.User = _umh.GetEnvironmentVar("username");
                            break;
                        }
                }
            }
            else
            {
                startupItem.Type = EntryType.Service;
                startupItem.TypeStr = EntryType.Service.ToString();
            }
        }

        /// <summary>
        /// Fetches location for startup entry, from item.RegItem or item.location depending on is it a start up or not.
        /// </summary>
        private string GetStartupLocation(SpeedupInterface.BootOptimizerItem item, EntryType entryType)
        {
            // For startup folder entries the location is rebuilt as a quoted command; all other
            // types use RegItem unchanged.
            if (entryType == EntryType.StartupAll || entryType == EntryType.StartupCurrent)
            {
                // For a .lnk, the link target is quoted again and RegKey, when present, is
                // appended. Example: location C:\a\x.exe, with or without quotes, and RegKey -q
                // give "C:\a\x.exe" -q.
                if (item.RegPath.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
                {
                    // it's a link
                    string loc = String.Format("\"{0}\"", item.location.Trim('"'));
                    if (!String.IsNullOrEmpty(item.RegKey))
                    {
                        loc = loc + " " + item.RegKey;
                    }
                    return loc;
                }
                else
                {
                    // Otherwise the path without its first character is quoted. Example: RegPath
                    // Xabc gives "abc".
                    return String.Format("\"{0}\"", item.RegPath.Substring(1));
                }
            }
            
            return item.RegItem;
        }

        private StartupItem MakeStartupItem(SpeedupInterface.BootOptimizerItem item)
        {
            // Tag is cast directly to StartupState. OldState None marks an entry with no earlier
            // guarded state until compare mode fills it in.
            var startupItem = new StartupItem()
            {
                State = (StartupState)item.Tag,
                OldState = StartupState.None,
                Name = item.Title,
                Location = item.location,
                Wow64 = false,
                Managed = false,
                User = String.Empty
            };

            UpdateType(ref startupItem, item.Type, (int)item.RegRoot, item.RegAttributes);
            return startupItem;           
        }

        #endregion

        #region  IBootOptimizerAnalyzeCallback implementation

        #region AnalyzesDelegate

        /// <summary>
        /// Used for processing a new incoming item
        /// </summary>
        /// <param name="item">Item</param>
        public void OnNewItem(SpeedupInterface.BootOptimizerItem item)
        {
            // Null items, and items without a title or location, are logged and ignored, because
            // the key and the location handling need both.
            if (item == null)
            {
                return;
            }

            if (item.Title == null || item.location == null)
            {
                if (item.Title != null)
                {
                    Log.Error(LogModule.GeneralLog, "Incorrect startup item: Title = " + item.Title + ", Location = null");
                }
                else if (item.location != null)
                {
                    Log.Error(LogModule.GeneralLog, "Incorrect startup item: Title = null, Location = " + item.location);
                }
                else
                {
                    Log.Error(LogModule.GeneralLog, "Incorrect startup item: Title = null, Location = null");
                }
                return;
            }
            
            StartupItem startupItem = MakeStartupItem(item);
            
            // The scheduled list gets a copy whose Location is rebuilt by GetStartupLocation, so
            // the guarded item keeps its own location. Services are left out.
            if (_updateScheduledStartup && startupItem.Type != EntryType.Service)
            {
                StartupItem scheduled = startupItem.Clone();
                scheduled.Location = this.GetStartupLocation(item, scheduled.Type);
                _scheduledStartupList.Add(scheduled);
            }

            var key = MakeKey(startupItem);
            // Holding the lock across each check-and-add keeps a key from being added twice if
            // items arrive on several threads.
            lock (_startupList)
            {
                if (CompareMode == false)
                {
                    try
                    {
                        // When a previous list exists, Managed comes from its entry with the same
                        // key, and a key missing from it stays unmanaged. Without a previous list,
                        // the flag is probed on disk or in the registry.
                        if (_dbDataExists)
                        {
                            if (_startupListOld.ContainsKey(key))
                            {
                                startupItem.Managed = _startupListOld[key].Managed;
                            }
                            else
                            {
                                Log.Info(LogModule.GeneralLog, "Key doesn't exist " + key, false);
                            }
                        }
                        else
                        {
                            startupItem.Managed = IsManaged(item, startupItem.Type, startupItem.Wow64);
                        }
                        // For a repeated key the first item is kept, but it becomes managed if any
                        // repeat is managed.
                        if (_startupList.ContainsKey(key) == false)
                        {
                            _startupList.Add(key, startupItem);
                        }
                        else
                        {
                            if (startupItem.Managed == true)
                            {
                                _startupList[key].Managed = true;
                            }

                            if (AreOptimizedGuarded == false)
                            {
                                RemoveDuplicates(item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and the item is left out of the list.
                        Log.Error(LogModule.GeneralLog, String.Format("Can't add entry \"{0}\" to StartupGuard list, error = {1}", key, ex.Message));
                    }
                }
                else
                {
                    // In compare mode, a key reported a second time in the same run, with guarding
                    // off, leads to a RemoveDuplicates call and is treated as Enabled for the
                    // comparison.
                    if (_keys.Exists(k => key.Equals(k)) && AreOptimizedGuarded == false)
                    {
                        RemoveDuplicates(item);
                        startupItem.State = StartupState.Enabled;
                    }
                    else
                    {
                        _keys.Add(key);
                    }

                    if (_startupList.ContainsKey(key) == true)
                    {
                        StartupItem guardedItem = _startupList[key];
                        // No change is recorded when the state matches the guarded state, or when
                        // guarding is on and the guarded entry is managed.
                        if (guardedItem.State == startupItem.State || (AreOptimizedGuarded == true && guardedItem.Managed == true))
                        {
                            return;
                        }
                        else
                        {
                            // OldState is set only for keys that are already guarded. New keys
                            // keep None, which PositiveChange treats as a new item.
                            startupItem.OldState = guardedItem.State;
                            Log.Info(LogModule.GeneralLog, String.Format(" * Startup item {0}, state = {1}, oldState = {2}", startupItem.Name, startupItem.State, startupItem.OldState), false);
                        }
                    }
                    else
                    {
                        Log.Info(LogModule.GeneralLog, String.Format(" * Startup item {0}, state = {1}", startupItem.Name, startupItem.State), false);
                    }


                    // Only the first change for a key is kept.
                    if (_changes.ContainsKey(key)) //can happen for some wow64
                    {
                        return;
                    }
                    else
                    {
                        // An Advice of 0 counts as a recommendation to delay.
                        bool delayRecommended = item.Advice == 0;
                        if (this.PositiveChange(startupItem, delayRecommended))
                        {
                            Log.Info(LogModule.GeneralLog, "Skip this change since it's a positive one", false);
                        }
                        else
                        {
                            _changes.Add(key, startupItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a change is positive and so not recorded. Disabled always is. Delayed is
        /// when the item is new or a delay is recommended. Enabled is only for a new item with no
        /// delay recommended. Example: an entry guarded as Disabled and now reported Enabled has
        /// OldState Disabled, so false comes back and the change is recorded.
        /// </summary>
        private bool PositiveChange(StartupItem startupItem, bool delayRecommended)
        {
            switch (startupItem.State)
            {
                case StartupState.Disabled:
                    {
                        // a disable is always a positive change
                        return true;
                    }
                case StartupState.Delayed:
                    {
                        if (startupItem.OldState == StartupState.None)
                        {
                            // not registry change, new item
                            return true;
                        }
                        else
                        {
                            return delayRecommended;
                        }
                    }
                case StartupState.Enabled:
                    {
                        return (startupItem.OldState == StartupState.None && !delayRecommended);
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Checks whether the entry is already in the application's delay-load store. Startup
        /// folder entries match a file of the same name in a per-scope folder, and autorun and
        /// service entries match a registry value. Services are matched on RegItem and other types
        /// on Title.
        /// </summary>
        private bool IsManaged(SpeedupInterface.BootOptimizerItem item, EntryType entryType, bool wow64)
        {
            string location = "";
            string location2 = "";
            string itemName = (entryType == EntryType.Service) ? item.RegItem : item.Title;

            switch (entryType)
            {
                case EntryType.AutorunAll:
                case EntryType.AutorunCurrent:
                    location = item.RegPath;
                    // Example: RegPath Software\X\Run becomes Software\X\Run\Speedup DelayLoad. A
                    // path that already ends in that name is used as it is.
                    if (!location.EndsWith("Speedup DelayLoad"))
                    {
                        location = Path.Combine(location, "Speedup DelayLoad");
                    }
                    break;
                case EntryType.Service:
                    location = "SYSTEM\\CurrentControlSet\\Services\\SpeedupOptimized";
                    break;
                case EntryType.StartupAll:
                    location2 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dalrotia\\SystemSpeedup\\Delay Load for ALL";
                    break;
                case EntryType.StartupCurrent:
                    location2 = _umh.GetEnvironmentVar("%LocalAppdata%") + "\\Dalrotia\\SystemSpeedup\\Delay Load for Current";
                    break;
            }

            // Folder-based types set only location2 and registry-based types set only location, so
            // only one branch runs. Any other type returns false.
            if (!String.IsNullOrEmpty(location2))
            {
                if (Directory.Exists(location2))
                {
                    String[] files = Directory.GetFiles(location2);
                    foreach (string file in files)
                    {
                        // The name is the text between the last backslash and the last dot, so
                        // C:\d\Foo.lnk gives Foo. Files with no dot are skipped.
                        int slash_last_index = file.LastIndexOf('\\');
                        int dot_last_index = file.LastIndexOf('.');
                        if (slash_last_index >= 0 && dot_last_index >= 0)
                        {
                            string fileName = file.Substring(slash_last_index + 1, dot_last_index - slash_last_index - 1);
                            if (itemName.Equals(fileName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true; ;
                            }
                        }
                    }
                }
                else
                {
                    Log.Info(LogModule.GeneralLog, "Directory doesn't exist: " + location2, false);
                    return false;
                }
            }
            else if (!String.IsNullOrEmpty(location))
            {
                // Current-user autoruns are read under HKEY_USERS and all others under
                // HKEY_LOCAL_MACHINE. The 64-bit view is used only for non-WOW64 machine-wide
                // autoruns on a 64-bit OS.
                RegistryHive regHkey = (entryType == EntryType.AutorunCurrent) ? RegistryHive.Users : RegistryHive.LocalMachine;
                RegistryView regView = ((entryType == EntryType.AutorunAll) && (!wow64)) && (Environment.Is64BitOperatingSystem == true) ? RegistryView.Registry64 : RegistryView.Registry32;

                using (RegistryKey hkey = RegistryKey.OpenBaseKey(regHkey, regView))
                using (RegistryKey h = hkey.OpenSubKey(location))
                {
                    if (h != null)
                    {

                        string[] names = h.GetValueNames();
                        foreach (string name in names)
                        {
                            if (entryType == EntryType.Service)
                            {
                                // A service value matches when its name is the service name
                                // followed by a dot, such as svc.anything for item svc.
                                if (name.StartsWith(itemName + '.', StringComparison.InvariantCultureIgnoreCase))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (name.Equals(itemName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Info(LogModule.GeneralLog, "Can't open delay load " + location, false);
                    }
                }
            }

            return false;
        }

        #endregion

        #endregion
    }

    #endregion Public Classes
}
