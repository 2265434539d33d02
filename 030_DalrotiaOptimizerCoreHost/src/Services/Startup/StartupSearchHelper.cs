/*
 * Scans one user session for programs that start at logon or boot and turns each one into a
 * startup item. The sources are the startup folders, the delay-load folders under the optimizer's
 * app data, the Run registry key and its "Optimizer DelayLoad" subkey, entries msconfig lists as
 * disabled, and Windows services. The public methods FindFileItems, FindRegistryItems and
 * FindServiceItems each join the lists built by private search helpers, in a fixed order. The
 * first two set the session on UserModeHelperBackend and cache that session's user name, which
 * helpers later read for msconfig lookups and hive paths. FindServiceItems first builds the
 * svchost DLL map and the shadow suffix that the service search depends on.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Services.Backends;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using IUnityContainer = Microsoft.Practices.Unity.IUnityContainer;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using Microsoft.Win32;

namespace  Dalrotia.Optimizer.Core.Host.Services.Startup
{
    /// <summary>
    /// Backends and the container come in through Unity [Dependency] property injection, so they
    /// are set only after the constructor has run and must not be used inside it.
    /// </summary>
    public class StartupSearchHelper
    {
        /// <summary>
        /// Created on first use by GetMsConfigStartup and null before that, which is why
        /// LoadUserEnvironment only updates it when it already exists.
        /// </summary>
        private MsconfigStartup _msconfigStartup;

        /// <summary>
        /// Passed on to the MsconfigStartup constructor when that object is registered in the
        /// container.
        /// </summary>
        private readonly bool _isWin8OrHigher;
        /// <summary>
        /// Maps a service key name to the resolved ServiceDll path of an svchost-hosted service. It
        /// is null until FindServiceItems runs, and while it is set ServiceGetImagePath returns the
        /// DLL instead of ImagePath.
        /// </summary>
        private Dictionary<string, string> _serviceDllList;

        /// <summary>
        /// Used only to register and resolve the shared MsconfigStartup instance.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IServicesBackend ServicesBackend { get; set; }

        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        /// <summary>
        /// Set by FindFileItems and FindRegistryItems from the session's user, so per-user msconfig
        /// queries and HKEY_USERS lookups made before either call see an empty name.
        /// </summary>
        private string _currentUserName = string.Empty;

        public StartupSearchHelper(bool isWin8OrHigher)
        {
            _isWin8OrHigher = isWin8OrHigher;
        }

        /// <summary>
        /// Points the user-mode backend, and the msconfig reader if it has been created, at another
        /// session. Any exception, including one from a missing backend, is logged and not
        /// rethrown.
        /// </summary>
        public void LoadUserEnvironment(int sessionId)
        {
            try
            {
                UserModeHelperBackend.SessionId = sessionId;

                if (_msconfigStartup != null)
                {
                    _msconfigStartup.SessionId = sessionId;
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.StartupManager, string.Format("Failed to load environment for session {0}, error = {1}", sessionId, e.Message));
            }
        }

        /// <summary>
        /// Registers MsconfigStartup as a container-controlled singleton built with the OS flag,
        /// resolves it once and caches it. The session id is copied from the backend only at
        /// creation, and after that only LoadUserEnvironment changes it.
        /// </summary>
        private MsconfigStartup GetMsConfigStartup()
        {
            if (_msconfigStartup == null)
            {
                Container.RegisterType<MsconfigStartup>(new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(_isWin8OrHigher));

                _msconfigStartup = Container.Resolve<MsconfigStartup>();
                _msconfigStartup.SessionId = UserModeHelperBackend.SessionId;
            }

            return _msconfigStartup;
        }

        #region Helpers

        /// <summary>
        /// Case-insensitive substring test on the product name: "C:\Program Files\DALROTIA\x.exe"
        /// gives true, while null or whitespace gives false. Matching items are dropped from most
        /// searches.
        /// </summary>
        public static bool IsBlacklisted(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            return value.IndexOf("dalrotia", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Same substring test with "microsoft". It is applied to a service's publisher string to
        /// set IsSystem.
        /// </summary>
        public static bool IsSystem(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            return value.IndexOf("microsoft", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Replaces every occurrence of oldValue, matched under comparisonType. Because each pass
        /// searches again from index 0, the early return for a replacement equal to oldValue is
        /// what stops the loop from matching the same text forever. Null newValue becomes empty,
        /// and a null or empty str is returned as is.
        /// </summary>
        private string Replace(string str, string oldValue, string newValue, StringComparison comparisonType)
        {
            newValue = newValue ?? string.Empty;

            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(oldValue) || oldValue.Equals(newValue, comparisonType))
                return str;

            int foundAt;
            // Search restarts at 0 after each replacement, so text produced by an earlier
            // replacement is scanned again.
            while ((foundAt = str.IndexOf(oldValue, 0, comparisonType)) != -1)
            {
                str = str.Remove(foundAt, oldValue.Length).Insert(foundAt, newValue);
            }

            return str;
        }

        /// <summary>
        /// Rewrites %ProgramFiles% and %CommonProgramFiles% through %ProgramW6432% when is64Bit is
        /// true. In a 32-bit process the plain variables expand to the x86 folders, so this mapping
        /// lets 64-bit paths point at the native folder. Example: with is64Bit true and
        /// %ProgramW6432% = C:\Program Files, "%CommonProgramFiles%\a.dll" becomes "C:\Program
        /// Files\Common Files\a.dll". Any other variables are expanded afterwards.
        /// </summary>
        public string ResolveEnvVar(string value, bool is64Bit)
        {
            string result;

            try
            {
                // Item1 is the token to find, Item2 is the mapping for 32-bit and Item3 the
                // mapping for 64-bit. %CommonProgramFiles% is rebuilt from the Program Files root,
                // not from its own variable.
                var replacements = new List<Tuple<string, string, string>>()
                                   {
                                       Tuple.Create("%ProgramFiles%", "%ProgramFiles%", "%ProgramW6432%"),
                                       Tuple.Create("%CommonProgramFiles%", @"%ProgramFiles%\Common Files", @"%ProgramW6432%\Common Files")
                                   };

                foreach (var pair in replacements)
                {
                    var var = is64Bit ? pair.Item3 : pair.Item2;
                    var varExpanded = UserModeHelperBackend.ExpandEnvironmentVariables(var);
                    var replaced = Replace(value, pair.Item1, varExpanded, StringComparison.InvariantCultureIgnoreCase);

                    Log.Spam(LogModule.StartupManager,
                             @"Resolve: " + value +
                             @" 64bit: " + is64Bit +
                             @" expand: " + pair.Item1 +
                             @" mapped: " + var +
                             @" expanded " + varExpanded +
                             @" -> " + replaced);

                    // Carrying the replaced string forward means that on an exception the catch
                    // returns whatever replacements had already been applied.
                    value = replaced;
                }

                // Final pass expands every remaining variable through the backend, not through
                // Environment.
                result = UserModeHelperBackend.ExpandEnvironmentVariables(value);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.StartupManager, string.Format("Cannot resolve env vars for {0}: {1}", value, e.Message));
                result = value;
            }

            return result;
        }

        /// <summary>
        /// True only for a path that is not a .lnk and that exists. A shortcut whose target could
        /// not be resolved keeps its .lnk path and so counts as invalid. The second log label
        /// prints the existence result itself.
        /// </summary>
        public bool FileIsValidItem(string fileName)
        {
            var notLnk = !fileName.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase);
            Log.Spam(LogModule.StartupManager, @"FileIsValidItem not .lnk: " + notLnk + @" @ " + fileName);

            var fileExists = FileSystemBackend.FileExistsEnv(fileName, true);
            Log.Spam(LogModule.StartupManager, @"FileIsValidItem not Exists: " + fileExists + @" @ " + fileName);

            return notLnk && fileExists;
        }

        /// <summary>
        /// Resolves a shortcut's target and arguments on a new single-threaded-apartment thread and
        /// joins it, so the caller blocks until the lookup ends. On failure the original .lnk path
        /// and the caller's arguments are kept, and the result is then passed through ResolveEnvVar
        /// for the OS bitness.
        /// </summary>
        private string FileGetShortcutItemTarget(string shortcutPath, ref string arguments)
        {
            // Copies captured by the worker lambda. The ref parameter cannot be used inside a
            // lambda, so the result is written back after Join.
            var paramsShortcutPath = shortcutPath;
            var paramsArguments = arguments;

            try
            {
                var thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        paramsShortcutPath = FileSystemBackend.GetShortcutTarget(paramsShortcutPath, UserModeHelperBackend.SessionId, out paramsArguments);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.StartupManager, string.Format("Cannot get shortcut target for {0}: {1}", shortcutPath, ex.Message));
                    }
                });
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.StartupManager, string.Format("Cannot get shortcut target for {0}: {1}", shortcutPath, e.Message));
            }

            // Written back even when the lookup failed, in which case it still holds the caller's
            // value.
            arguments = paramsArguments;
            return ResolveEnvVar(paramsShortcutPath, System.Environment.Is64BitOperatingSystem);
        }

        /// <summary>
        /// Only .lnk files are resolved. Any other path is returned unchanged and arguments is left
        /// untouched.
        /// </summary>
        private string FileGetItemTarget(string fileName, ref string arguments)
        {
            if (fileName.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
            {
                return FileGetShortcutItemTarget(fileName, ref arguments);
            }

            return fileName;
        }

        /// <summary>
        /// An item already marked Disabled is disabled without a lookup. Otherwise msconfig is
        /// asked about a Link entry with this name, using the cached user for per-user items and an
        /// empty user for all-users items, and with IsWow64 fixed at false. With checkMsconfig off
        /// the result is false.
        /// </summary>
        private bool FileIsDisabled(BootStoreItemState currentState, bool checkMsconfig,
                                           string fileName, bool forCurrentUser)
        {
            if (currentState == BootStoreItemState.Disabled)
            {
                return true;
            }

            if (checkMsconfig)
            {
                return GetMsConfigStartup().IsEntryDisabled(new MsconfigItemInfo()
                {
                    EntityType = MscEntityType.Link,
                    Name = fileName,
                    UserName = forCurrentUser ? _currentUserName : string.Empty,
                    IsWow64 = false
                });
            }

            return false;
        }

        /// <summary>
        /// Lists every file under location recursively and builds one file item per file. It skips
        /// desktop.ini and, when checkBlacklisted is set, product-related files, either by their
        /// own path or by their resolved shortcut target. Publisher, validity and disabled state
        /// are worked out from the resolved target.
        /// </summary>
        private List<IFileStartupItem> SearchFileCustomFolder(string location, BootStoreItemState currentState, bool forCurrentUser, bool checkDisabled, bool checkBlacklisted)
        {
            Log.Info(LogModule.StartupManager, string.Format("Searching for startup file items in \"{0}\"...", location), false);

            // AllDirectories means files in subfolders of the startup folder are reported as items
            // too.
            var fileInfos = FileSystemBackend.GetFiles(location, "*", SearchOption.AllDirectories);
            if (!fileInfos.Any())
                return new List<IFileStartupItem>();

            var result = new List<IFileStartupItem>(fileInfos.Count());

            foreach (var fileInfo in fileInfos)
            {
                var itemName = fileInfo.Name;

                if (itemName.ToLowerInvariant().Equals("desktop.ini"))
                    continue;

                // First blacklist test, on the file's own path, before any shortcut is resolved. A
                // second test on the resolved target follows further down.
                if (checkBlacklisted && IsBlacklisted(fileInfo.FullName))
                    continue;

                // Title is the file name without its extension, so "Tool.lnk" becomes "Tool".
                var title = Path.ChangeExtension(itemName, null);
                var cmdArgs = string.Empty;
                var tpath = FileGetItemTarget(fileInfo.FullName, ref cmdArgs);
                var filePublisher = FileSystemBackend.GetFilePublisher(tpath);
                var isDisabled = FileIsDisabled(currentState, checkDisabled, itemName, forCurrentUser);
                var isValid = FileIsValidItem(tpath);

                var itemState = isDisabled ? BootStoreItemState.Disabled : currentState;

                if (checkBlacklisted && IsBlacklisted(tpath))
                    continue;

                // ItemFileName is always built in the session's Startup or Common Startup folder,
                // even for files found in a delay-load folder. BackupFile holds the found path
                // only for those two delay-load folders. When the target is invalid, the icon and
                // target fall back to the file itself.
                var item = new FileStartupItem
                {
                    Title = title,
                    Publisher = string.IsNullOrEmpty(filePublisher) ? @"STR_UNKNOWN" : filePublisher,
                    IsValid = isValid,
                    IsSystem = false,
                    CurrentState = itemState,
                    RecommendedState = isDisabled ? BootStoreItemState.Disabled : BootStoreItemState.OnDemand,
                    IconFileName = isValid ? tpath : fileInfo.FullName,
                    ItemFileName = Path.Combine(forCurrentUser ? UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.Startup) : UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.CommonStartup), itemName),
                    TargetFileName = isValid ? tpath : fileInfo.FullName,
                    BackupFile = (location.EndsWith("Delay Load for ALL", StringComparison.InvariantCultureIgnoreCase) ||
                                 location.EndsWith("Delay Load for Current", StringComparison.InvariantCultureIgnoreCase)) ? fileInfo.FullName : string.Empty,
                    CmdArgs = cmdArgs,
                    UserName = forCurrentUser ? _currentUserName : string.Empty,
                };

                Log.Spam(LogModule.StartupManager, string.Format("Found startup file item \"{0}\" bf {1} ca {2} cs {3} if {4} is {5} iv {6} in {7} os {8} p {9} rs {10} tf {11} t {12} u {13}",
                                                                    fileInfo, item.BackupFile, item.CmdArgs, item.CurrentState, item.IconFileName,
                                                                    item.IsSystem, item.IsValid, item.ItemFileName, item.OptimizedState, item.Publisher,
                                                                    item.RecommendedState, item.TargetFileName, item.Title, item.UserName));

                result.Add(item);
            }

            Log.Spam(LogModule.StartupManager, string.Format("Done searching for startup file items in \"{0}\"...", location));

            return result;
        }

        /// <summary>
        /// Turns the Link entries msconfig lists as disabled for this scope into items whose
        /// current and recommended states are both Disabled. TargetFileName keeps the raw command,
        /// while IconFileName and the validity check use the target parsed from the command after
        /// expansion for the 32-bit layout.
        /// </summary>
        private List<IFileStartupItem> FileSearchDisabledMsConfigEntries(bool forCurrentUser)
        {
            var userName = forCurrentUser ? _currentUserName : string.Empty;

            var items = GetMsConfigStartup().GetDisabledItemsList(MscEntityType.Link, userName);

            if (!items.Any())
                return new List<IFileStartupItem>();

            var result = new List<IFileStartupItem>(items.Count());

            foreach (var item in items)
            {
                // Entries without a command are skipped because every later step depends on it.
                if (item.Command == null) continue;
                var cmd = ResolveEnvVar(item.Command, false);

                if (IsBlacklisted(item.Name) || IsBlacklisted(cmd))
                    continue;
                var Target = FileUtils.GetCmdTarget(cmd);
                var FilePublisher = FileSystemBackend.GetFilePublisher(Target);
                var fileExists = FileSystemBackend.FileExistsEnv(Target, true);

                Log.Spam(LogModule.StartupManager, string.Format("Found startup msconfig item \"{0}\"", item.Name));

                result.Add(new FileStartupItem
                {
                    Title = item.Name,
                    Publisher = string.IsNullOrEmpty(FilePublisher) ? @"STR_UNKNOWN" : FilePublisher,
                    IsValid = fileExists,
                    IsSystem = false,
                    CurrentState = BootStoreItemState.Disabled,
                    RecommendedState = BootStoreItemState.Disabled,
                    IconFileName = Target,
                    ItemFileName = item.Path,
                    BackupFile = item.BackupFile,
                    TargetFileName = item.Command,
                    CmdArgs = string.Empty,
                    UserName = forCurrentUser ? _currentUserName : string.Empty,
                });
            }

            return result;
        }

        /// <summary>
        /// Standard startup folders are scanned as Enabled with both msconfig and blacklist checks.
        /// Only SpecialFolder.Startup counts as per-user, and every other folder is treated as
        /// all-users.
        /// </summary>
        private List<IFileStartupItem> SearchFileSpecialFolder(Environment.SpecialFolder folder)
        {
            var location = UserModeHelperBackend.GetShlVar(folder);

            return SearchFileCustomFolder(location, BootStoreItemState.Enabled, folder == Environment.SpecialFolder.Startup, true, true);
        }

        /// <summary>
        /// Delay-load folders live under the optimizer's app data. The per-user path is expanded in
        /// the session's environment through the backend, and the machine path through the process
        /// environment. These scans skip both the msconfig and the blacklist checks.
        /// </summary>
        private List<IFileStartupItem> SearchFileSpeedupFolder(string folder, BootStoreItemState state, bool currentUser)
        {
            var location = StartupDefinitions.GetOptimizerAppData(currentUser);

            location = (currentUser)
                           ? UserModeHelperBackend.ExpandEnvironmentVariables(location)
                           : Environment.ExpandEnvironmentVariables(location);

            return SearchFileCustomFolder(Path.Combine(location, folder), state, currentUser, false, false);
        }

        /// <summary>
        /// Returns an empty list if the backend was never injected. The session and user name must
        /// be set before any search, because the item and msconfig helpers read them. Results list
        /// all-users items first, then per-user items, each group ordered as startup folder,
        /// delay-load folder, msconfig-disabled entries.
        /// </summary>
        public List<IFileStartupItem> FindFileItems(int sessionId)
        {
            if (UserModeHelperBackend == null)
            {
                Log.Error(LogModule.StartupManager, "can't scan for file boot items: UserModeHelperBackend is null");
                return new List<IFileStartupItem>();
            }

            UserModeHelperBackend.SessionId = sessionId;

            _currentUserName = UserModeHelperBackend.GetUserName();

            var results = new List<IFileStartupItem>();

            // All users
            results.AddRange(SearchFileSpecialFolder(Environment.SpecialFolder.CommonStartup));
            // Delay-load items are reported with the OnDemand state.
            results.AddRange(SearchFileSpeedupFolder("Delay Load for ALL", BootStoreItemState.OnDemand, false));
            results.AddRange(FileSearchDisabledMsConfigEntries(false));

            // User
            results.AddRange(SearchFileSpecialFolder(Environment.SpecialFolder.Startup));
            results.AddRange(SearchFileSpeedupFolder("Delay Load for Current", BootStoreItemState.OnDemand, true));
            results.AddRange(FileSearchDisabledMsConfigEntries(true));

            return results;
        }

        #endregion

        #region Registry

        /// <summary>
        /// The current-user hive is turned into HKEY_USERS\&lt;sid&gt; for the cached session user,
        /// so that user's hive is read instead of the process's own HKEY_CURRENT_USER. Other hives
        /// use the root name from GlobalFunctions.KeyRootToString.
        /// </summary>
        private string HiveToString(RegistryHive hive)
        {
            if (hive == RegistryHive.CurrentUser)
            {
                var sid = RegistryBackend.GetSidByUserName(_currentUserName);
                return Path.Combine("HKEY_USERS", sid);
            }

            return GlobalFunctions.KeyRootToString((uint)hive);
        }

        /// <summary>
        /// Removes delayed registry items whose target file no longer exists
        /// </summary>
        private void RegistryCleanupRunDelayed(RegistryHive hive, bool is64Bit)
        {
            // Each value whose target, parsed from the expanded command, does not exist is
            // deleted. Non-string values are left alone. An exception is logged and ends the whole
            // pass, so later values are not checked.
            try
            {
                var listKey = Path.Combine(HiveToString(hive), @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "Optimizer DelayLoad");
                var items = RegistryBackend.GetValueNames(string.Empty, listKey, is64Bit);

                foreach (var item in items)
                {
                    var value = RegistryBackend.GetValue(listKey, item, null, is64Bit) as string;
                    if (value == null)
                        continue;

                    var resolved = ResolveEnvVar(value, is64Bit);
                    // Existence here is checked through FileUtils directly, not through
                    // FileSystemBackend.
                    if (FileUtils.FileExistsEnv(FileUtils.GetCmdTarget(resolved), true))
                        continue;

                    Log.Info(LogModule.StartupManager, string.Format("Removing not existing delayed item: {0}", item), false);
                    RegistryBackend.DeleteValue(listKey, item, is64Bit);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.StartupManager, "Delayed registry items cannot be cleaned: " + e.Message);
            }
        }

        /// <summary>
        /// Same decision as FileIsDisabled, but as a Registry entry. The user name is sent for
        /// every hive except LocalMachine, and the registry view flag is passed through as IsWow64.
        /// </summary>
        private bool RegistryIsDisabled(BootStoreItemState currentState, bool checkMsconfig,
                                          string fileName, RegistryHive hive, bool is64Bit)
        {
            if (currentState == BootStoreItemState.Disabled)
            {
                return true;
            }

            if (checkMsconfig)
            {
                return GetMsConfigStartup().IsEntryDisabled(new MsconfigItemInfo()
                                                              {
                                                                  EntityType = MscEntityType.Registry,
                                                                  Name = fileName,
                                                                  UserName = hive != RegistryHive.LocalMachine ? _currentUserName : string.Empty,
                                                                  IsWow64 = is64Bit
                                                              });
            }

            return false;
        }

        /// <summary>
        /// Reads every value under the hive's subKey in the given registry view and builds one
        /// registry item per string value. Blacklisting and the msconfig check are optional and
        /// depend on which run list is being scanned.
        /// </summary>
        private List<IRegistryStartupItem> RegistrySearchCustomEntries(RegistryHive hive,
                                                                       string subKey, bool is64Bit, BootStoreItemState currentState,
                                                                       bool checkBlacklisted, bool checkDisabled)
        {
            Log.Verbose(LogModule.StartupManager, @"RegistrySearchCustomEntries " + hive + @" " + subKey + @" " + is64Bit);

            var listKey = Path.Combine(HiveToString(hive), subKey);
            var entries = RegistryBackend.GetValueNames(string.Empty, listKey, is64Bit);

            var result = new List<IRegistryStartupItem>(entries.Count);
            foreach (var itemName in entries)
            {
                // Values that are not strings give null through the as cast and are skipped.
                string cmdValue = RegistryBackend.GetValue(listKey, itemName, null, is64Bit) as string;
                if (cmdValue == null)
                    continue;

                var cmdExpanded = ResolveEnvVar(cmdValue, is64Bit);

                Log.Verbose(LogModule.StartupManager, @"Value: " + itemName + @": " + cmdValue + @" expand: " + cmdExpanded);

                // The blacklist test covers both the value name and the expanded command.
                if (checkBlacklisted && (IsBlacklisted(itemName) || IsBlacklisted(cmdExpanded)))
                    continue;

                var target = FileUtils.GetCmdTarget(cmdExpanded);
                var filePublisher = FileSystemBackend.GetFilePublisher(target);
                var fileExists = FileSystemBackend.FileExistsEnv(target, true);
                var isDisabled = RegistryIsDisabled(currentState, checkDisabled, itemName, hive, is64Bit);

                var itemState = isDisabled ? BootStoreItemState.Disabled : currentState;

                Log.Spam(LogModule.StartupManager, string.Format("Found startup registry item \"{0}\" @ \"{1}\" valid: {2}", itemName, target, fileExists));

                // Value keeps the raw, unexpanded command. Key goes through RemoveSpecialKeys, so
                // delay-load items report the parent Run key.
                result.Add(new RegistryStartupItem
                {
                    Title = itemName,
                    Publisher = string.IsNullOrEmpty(filePublisher) ? @"STR_UNKNOWN" : filePublisher,
                    IsValid = fileExists,
                    IsSystem = false,
                    CurrentState = itemState,
                    RecommendedState = isDisabled ? BootStoreItemState.Disabled : BootStoreItemState.OnDemand,
                    IconFileName = target,
                    Key = RemoveSpecialKeys(listKey.TrimEnd('\\')),
                    Value = cmdValue,
                    UserName = hive == RegistryHive.LocalMachine ? string.Empty : _currentUserName,
                    IsWow64 = is64Bit,
                });
            }

            return result;
        }

        /// <summary>
        /// Drops the last path segment when the key ends with the delay-load subkey, so
        /// "…\CurrentVersion\Run\Optimizer DelayLoad" becomes "…\CurrentVersion\Run". EndsWith is
        /// called without a comparison type, so letter case must match.
        /// </summary>
        private string RemoveSpecialKeys(string keyName)
        {
            if (keyName.EndsWith(@"Optimizer DelayLoad"))
            {
                return keyName.Substring(0, keyName.LastIndexOf('\\'));
            }
            return keyName;
        }

        /// <summary>
        /// Ordinary Run values are Enabled, with blacklist and msconfig checks turned on.
        /// </summary>
        private List<IRegistryStartupItem> RegistrySearchRunEntries(RegistryHive hive, bool is64Bit)
        {
            return RegistrySearchCustomEntries(hive, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", is64Bit, BootStoreItemState.Enabled, true, true);
        }

        /// <summary>
        /// Delay-load values are OnDemand and are neither blacklisted nor checked against msconfig.
        /// </summary>
        private List<IRegistryStartupItem> RegistrySearchDelayedEntries(RegistryHive hive, bool is64Bit)
        {
            return RegistrySearchCustomEntries(hive, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\Optimizer DelayLoad", is64Bit,
                                               BootStoreItemState.OnDemand, false, false);
        }

        /// <summary>
        /// Turns the Registry entries msconfig lists as disabled for this scope into Disabled
        /// items. Unlike the file variant, it also handles a null list.
        /// </summary>
        private List<IRegistryStartupItem> RegistrySearchDisabledMsConfigEntries(bool forCurrentUser)
        {
            var userName = forCurrentUser ? _currentUserName : string.Empty;

            var items = GetMsConfigStartup().GetDisabledItemsList(MscEntityType.Registry, userName);

            if (items == null || !items.Any())
                return new List<IRegistryStartupItem>();

            var result = new List<IRegistryStartupItem>(items.Count());

            foreach (var item in items)
            {
                if (item.Command == null) continue;
                var cmd = ResolveEnvVar(item.Command, false);

                if (IsBlacklisted(item.Name) || IsBlacklisted(cmd))
                    continue;

                var target = FileUtils.GetCmdTarget(cmd);
                var filePublisher = FileSystemBackend.GetFilePublisher(target);
                var fileExists = FileSystemBackend.FileExistsEnv(target, true);
                var isWow = false;

                // On a 64-bit OS an entry whose path starts with
                // HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft is flagged as WOW64. Any other path is
                // not.
                if (Environment.Is64BitOperatingSystem && item.Path.StartsWith(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft", StringComparison.InvariantCultureIgnoreCase))
                    isWow = true;
                
                // Key is rebuilt as the Run key under HKEY_USERS\<sid of the entry's own user>, or
                // under HKEY_LOCAL_MACHINE. UserName below, by contrast, takes the cached session
                // user.
                var key = forCurrentUser
                    ? Path.Combine(Registry.Users.Name, RegistryBackend.GetSidByUserName(item.UserName), @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run")
                    : Path.Combine(Registry.LocalMachine.Name, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");

                Log.Spam(LogModule.StartupManager, string.Format("Found startup msconfig item \"{0}\"", item.Name));

                result.Add(new RegistryStartupItem
                {
                    Title = item.Name,
                    Publisher = string.IsNullOrEmpty(filePublisher) ? @"STR_UNKNOWN" : filePublisher,
                    IsValid = fileExists,
                    IsSystem = false,
                    CurrentState = BootStoreItemState.Disabled,
                    RecommendedState = BootStoreItemState.Disabled,
                    IconFileName = target,
                    Key = key,
                    Value = item.Command,
                    UserName = forCurrentUser ? _currentUserName : string.Empty,
                    IsWow64 = isWow,

                });
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list if the backend was never injected, and otherwise sets the session
        /// and user name before scanning. Machine and user lists are read in the 32-bit view first,
        /// each followed by msconfig-disabled entries. On a 64-bit OS the machine Run and
        /// delay-load keys are then read again in the 64-bit view, while the user hive is read in
        /// only one view.
        /// </summary>
        public List<IRegistryStartupItem> FindRegistryItems(int sessionId)
        {
            if (UserModeHelperBackend == null)
            {
                Log.Error(LogModule.StartupManager, "can't scan for registry boot items: UserModeHelperBackend is null");
                return new List<IRegistryStartupItem>();
            }

            UserModeHelperBackend.SessionId = sessionId;

            _currentUserName = UserModeHelperBackend.GetUserName();

            var items = new List<IRegistryStartupItem>();

            items.AddRange(RegistrySearchRunEntries(RegistryHive.LocalMachine, false));
            items.AddRange(RegistrySearchDelayedEntries(RegistryHive.LocalMachine, false));
            items.AddRange(RegistrySearchDisabledMsConfigEntries(false));

            items.AddRange(RegistrySearchRunEntries(RegistryHive.CurrentUser, false));
            items.AddRange(RegistrySearchDelayedEntries(RegistryHive.CurrentUser, false));
            items.AddRange(RegistrySearchDisabledMsConfigEntries(true));

            if (Environment.Is64BitOperatingSystem)
            {
                items.AddRange(RegistrySearchRunEntries(RegistryHive.LocalMachine, true));
                items.AddRange(RegistrySearchDelayedEntries(RegistryHive.LocalMachine, true));
            }

            return items;
        }
        #endregion

        #region Services

        /// <summary>
        /// Returns the names of service keys whose Type is 16 or higher, which covers Win32 service
        /// types rather than drivers, and whose Start is 2 or 3, automatic or manual. A missing
        /// Type reads as 0 and a missing Start as -1, so such keys are left out, as are blank
        /// names.
        /// </summary>
        public List<string> ServiceQuickSearch(bool wow64 = false)
        {
            var Entries = RegistryBackend.GetSubKeyNames(string.Empty, @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", wow64);

            return Entries.Where(e =>
                                     {
                                         var isspecial = false;

                                         if (!string.IsNullOrWhiteSpace(e))
                                         {
                                             var type =
                                                 Convert.ToInt32(
                                                     RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", e), "Type", 0,
                                                                                   wow64));

                                             if (type >= 16)
                                             {
                                                 var start =
                                                     Convert.ToInt32(
                                                         RegistryBackend.GetValue(
                                                             Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", e), "Start", -1,
                                                             wow64));

                                                 if (start == 2 || start == 3)
                                                 {
                                                     isspecial = true;
                                                 }
                                             }
                                         }
                                         return isspecial;
                                     }).ToList();
        }

        /// <summary>
        /// The Parameters subkey is checked before the service key itself, in the 64-bit view, and
        /// the first non-blank ServiceDll found is resolved for the OS bitness. If neither key has
        /// one, the result is empty.
        /// </summary>
        private string ServiceGetSvcHostDllFileName(string serviceName)
        {
            string[] checkKeys = { "Parameters", string.Empty };
            foreach (var key in checkKeys)
            {
                var dllName = RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\", serviceName, key), "ServiceDll", "", true) as string;

                if (string.IsNullOrWhiteSpace(dllName))
                    continue;

                return ResolveEnvVar(dllName, System.Environment.Is64BitOperatingSystem);
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a map from service name to DLL path for services whose ImagePath contains
        /// "\System32\svchost.exe -k". These services share one executable, so the DLL is what
        /// identifies them. A missing ImagePath reads as an empty string and is skipped.
        /// </summary>
        private Dictionary<string, string> ServiceLoadServiceDllList()
        {
            var dlls = new Dictionary<string, string>();
            var subKeys = RegistryBackend.GetSubKeyNames(string.Empty,
                                                         @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", true);

            foreach (var subKey in subKeys)
            {
                var image = (string)RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", subKey),
                                                             @"ImagePath", @"", true);

                if (image.IndexOf(@"\System32\svchost.exe -k", StringComparison.InvariantCultureIgnoreCase) < 0)
                    continue;

                var dllName = ServiceGetSvcHostDllFileName(subKey);

                if (!string.IsNullOrWhiteSpace(dllName))
                {
                    dlls.Add(subKey, dllName);
                }
            }

            return dlls;
        }

        /// <summary>
        /// Compares each service key name with the one before it in the returned list. When a name
        /// begins with its predecessor, the leftover tail is counted, and the most frequent tail is
        /// returned. Example: Svc, Svc_x, Web, Web_x gives "_x" with count 2. Only adjacent pairs
        /// are compared, so a variant that does not directly follow its base name is never counted.
        /// If no pair matches, the result is empty.
        /// </summary>
        private string ServiceGetShadowSuffix()
        {
            var subKeys = RegistryBackend.GetSubKeyNames(string.Empty, @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", true);

            var dCount = new Dictionary<string, int>();

            for (int i = 0; i < subKeys.Count(); i++)
            {
                if (i != 0 && subKeys[i].StartsWith(subKeys[i - 1]))
                {
                    var shadow = subKeys[i].Substring(subKeys[i - 1].Length);

                    if (dCount.ContainsKey(shadow))
                    {
                        dCount[shadow] = dCount[shadow] + 1;
                    }
                    else
                    {
                        dCount.Add(shadow, 1);
                    }
                }
            }

            if (dCount.Any())
            {
                // Keeps the higher count. On a tie the later pair in dictionary enumeration wins.
                var consistent = dCount.Aggregate((a, b) => (a.Value > b.Value) ? a : b);

                return consistent.Key;
            }

            return string.Empty;
        }

        /// <summary>
        /// An svchost service returns its DLL from the map built by FindServiceItems. Otherwise
        /// ImagePath is read from the 64-bit view and, if it is empty and checkBackup is set, from
        /// the product's BootRestore copy in the 32-bit view. The result is then passed through
        /// ResolveEnvVar.
        /// </summary>
        public string ServiceGetImagePath(string serviceName, bool checkBackup = false)
        {
            if (_serviceDllList != null && _serviceDllList.ContainsKey(serviceName))
            {
                return _serviceDllList[serviceName];
            }

            var image =
                RegistryBackend.GetValue(
                    Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", serviceName), "ImagePath", "", true) as string;

            if (string.IsNullOrEmpty(image) && checkBackup)
            {
                image =
                    RegistryBackend.GetValue(
                        Path.Combine(@"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Optimizer\BootRestore\Services", serviceName), "ImagePath", "", false) as string;
            }

            return ResolveEnvVar(image, System.Environment.Is64BitOperatingSystem);
        }

        /// <summary>
        /// Maps the Start value to a boot state. Automatic becomes Enabled, or OnDemand when
        /// DelayedAutostart is 1. Manual becomes Optimized, Disabled stays Disabled, and Boot,
        /// System or any other value becomes Enabled. A missing Start value counts as Automatic.
        /// </summary>
        private BootStoreItemState ServiceGetCurrentState(string serviceName)
        {
            var start = (ServiceStartMode)RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", serviceName), "Start", ServiceStartMode.Automatic, true);

            switch (start)
            {
                case ServiceStartMode.Automatic:
                    var delayed = RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", serviceName), "DelayedAutostart", 0, true);
                    return (delayed.Equals(1)) ? BootStoreItemState.OnDemand : BootStoreItemState.Enabled;
                case ServiceStartMode.Manual:
                    return BootStoreItemState.Optimized;
                case ServiceStartMode.Disabled:
                    return BootStoreItemState.Disabled;
                default:
                    return BootStoreItemState.Enabled;
            }
        }

        /// <summary>
        /// When the path does not exist and has no extension, ".exe" is appended and existence is
        /// checked once more, so "C:\Svc\agent" is also tried as "C:\Svc\agent.exe".
        /// </summary>
        public bool ServiceIsValidItem(string fileName)
        {
            var fileExists = FileSystemBackend.FileExistsEnv(fileName, true);

            if (!fileExists && !string.IsNullOrWhiteSpace(fileName) && !Path.HasExtension(fileName))
            {
                fileName += ".exe";
                fileExists = FileSystemBackend.FileExistsEnv(fileName, true);
            }

            return fileExists;
        }

        /// <summary>
        /// Builds one item per service from ServicesBackend. It skips product-related services and
        /// services whose key is gone from the 64-bit registry view. Publisher, validity and
        /// IsSystem all come from the file the service runs, which is the DLL for svchost services.
        /// </summary>
        private List<IServiceStartupItem> ServiceSearchEntries()
        {
            var services = ServicesBackend.GetServices();
            if (!services.Any())
                return new List<IServiceStartupItem>();
 
            var result = new List<IServiceStartupItem>(services.Count());

            foreach (var service in services)
            {
                // Both the display name and the key name are tested, and services whose registry
                // key is already gone are dropped as well.
                if (IsBlacklisted(service.DisplayName) || IsBlacklisted(service.Name) || MarkedToRemove(service.Name))
                    continue;

                var itemName = service.Name;
                var isShadow = service.IsShadowCopyProtected;

                var tpath = ServiceGetImagePath(itemName);
                // The image path may carry switches, so the file itself is parsed out of it before
                // the publisher and existence checks.
                tpath = FileUtils.GetCmdTarget(tpath);

                var filePublisher = FileSystemBackend.GetFilePublisher(tpath);
                var isValid = ServiceIsValidItem(tpath);
                var startMode = ServiceGetCurrentState(itemName);

                // Product files hosted under a neutral service name are caught here, after the
                // path is known.
                if (IsBlacklisted(tpath))
                    continue;

                Log.Spam(LogModule.StartupManager, string.Format("Found startup service item \"{0}\"", itemName));

                result.Add(new ServiceStartupItem
                {
                    Title = service.DisplayName,
                    Publisher = string.IsNullOrEmpty(filePublisher) ? @"STR_UNKNOWN" : filePublisher,
                    IsValid = isValid,
                    IsSystem = IsSystem(filePublisher),
                    CurrentState = startMode,
                    RecommendedState = (startMode == BootStoreItemState.Enabled) ? BootStoreItemState.OnDemand : startMode,
                    IconFileName = tpath,
                    ItemName = itemName,
                    IsShadowCopyProtected = isShadow,
                });
            }

            return result;
        }

        /// <summary>
        /// True when the service's key no longer exists in the 64-bit view of the Services branch.
        /// </summary>
        private bool MarkedToRemove(string serviceName)
        {
            return !RegistryBackend.KeyExists("", Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", serviceName), true);
        }

        /// <summary>
        /// The svchost DLL map and the backend's shadow suffix are rebuilt on each call. They must
        /// be in place before ServiceSearchEntries, which reads the map through
        /// ServiceGetImagePath.
        /// </summary>
        public List<IServiceStartupItem> FindServiceItems(int sessionId)
        {
            _serviceDllList = ServiceLoadServiceDllList();
            ServicesBackend.ShadowSuffix = ServiceGetShadowSuffix();

            var results = new List<IServiceStartupItem>();
            results.AddRange(ServiceSearchEntries());

            return results;
        }

        #endregion
    }
}
