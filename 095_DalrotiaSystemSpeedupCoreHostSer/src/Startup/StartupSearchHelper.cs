/*
 * Collects the programs that start with Windows and turns each one into a startup item. It reads
 * file entries in the shared and per-user Startup folders and two delay folders, values under the
 * registry Run key and its delayed subkey, entries that MsconfigStartup reports as disabled,
 * scheduled tasks with boot, logon or certain event triggers, and Win32 services. The public Find*
 * methods are the entry points. FindFileItems and FindRegistryItems first set the backend session
 * and cache that session's user name, which the helpers later read for per-user paths and item
 * user names. Each command is expanded through ResolveEnvVar and its target is checked for
 * existence and publisher. The Run, Startup-folder, msconfig and service searches drop entries
 * that IsBlacklisted matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Backends;
using TaskAction = Microsoft.Win32.TaskScheduler.Action;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Startup
{
    /// <summary>
    /// Keeps per-scan state in fields: the session user name, a lazily built MsconfigStartup, a
    /// cached delay setting and a service DLL map. Calls on one instance therefore affect the
    /// lookups that later calls make through that instance.
    /// </summary>
    public class StartupSearchHelper
    {
        /// <summary>
        /// Used only by GetMsConfigStartup to register and resolve MsconfigStartup on first use.
        /// </summary>
        [Dependency] public IUnityContainer Container { get; set; }
        [Dependency] public IFileSystemBackend FileSystemBackend { get; set; }
        [Dependency] public IRegistryBackend RegistryBackend { get; set; }
        [Dependency] public IServicesBackend ServicesBackend { get; set; }
        [Dependency] public IUserModeHelperBackend UserModeHelperBackend { get; set; }
        [Dependency] public ITaskSchedulerBackend TaskSchedulerBackend { get; set; }
        [Dependency] public ISettingsServiceHost SettingsService { get; set; }

        /// <summary>
        /// User name of the session set by the last FindFileItems or FindRegistryItems call, and
        /// empty before either runs. It fills per-user UserName fields and drives the HKEY_USERS
        /// SID lookup in HiveToString.
        /// </summary>
        private string _currentUserName = string.Empty;
        /// <summary>
        /// Icon used for a scheduled task when no single executable target can be found for it.
        /// </summary>
        private readonly string _iconFileName = Path.Combine(GlobalFunctions.GetModuleDir(), "Dalrotia.SystemSpeedup.Core.Common.Library.dll");
        private readonly bool _isWin8OrHigher;

        /// <summary>
        /// Threshold in minutes read from settings, where -1 means not read yet. After the first
        /// read it holds the parsed number, or 0 if parsing failed, so settings are read at most
        /// once per instance.
        /// </summary>
        private int _delayInMin = -1;
        
        private MsconfigStartup _msconfigStartup;
        /// <summary>
        /// Maps each svchost-hosted service name to its expanded ServiceDll path and is rebuilt by
        /// each FindServiceItems call. While it is null, ServiceGetImagePath reads ImagePath only.
        /// </summary>
        private Dictionary<string, string> _serviceDllList;

        public StartupSearchHelper(bool isWin8OrHigher)
        {
            _isWin8OrHigher = isWin8OrHigher;
        }

        /// <summary>
        /// Switches the session that the backend uses for environment expansion, shell folders and
        /// user lookups. MsconfigStartup is updated only if it already exists; otherwise
        /// GetMsConfigStartup copies the session when it creates the object. Errors are logged and
        /// not rethrown.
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
            catch (Exception ex)
            {
                Log.Error(LogModule.TiSysMon, string.Format("Failed to load environment for session {0}, error = {1}", sessionId, ex.Message));
            }
        }

        /// <summary>
        /// Registers MsconfigStartup once as a container singleton built with the Windows 8 flag,
        /// resolves it and seeds its session from the backend. Later calls return the cached field
        /// and do not touch the container.
        /// </summary>
        private MsconfigStartup GetMsConfigStartup()
        {
            if (_msconfigStartup == null)
            {
                // ContainerControlledLifetimeManager makes every later Resolve of this type return
                // the same instance.
                Container.RegisterType<MsconfigStartup>(new ContainerControlledLifetimeManager(), new InjectionConstructor(_isWin8OrHigher));
                _msconfigStartup = Container.Resolve<MsconfigStartup>();
                _msconfigStartup.SessionId = UserModeHelperBackend.SessionId;
            }
            return _msconfigStartup;
        }

        /// <summary>
        /// Case-insensitive substring test against a fixed name. Null, empty or whitespace input
        /// returns false, so a missing value never excludes an item.
        /// </summary>
        public static bool IsBlacklisted(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            return value.IndexOf("dalrotia", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Same test as IsBlacklisted with a different fixed substring. It is applied to service
        /// publishers to set IsSystem.
        /// </summary>
        public static bool IsSystem(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            return value.IndexOf("microsoft", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Replaces every match using the given comparison; each pass searches again from index 0
        /// and splices newValue in. Example: "%PROGRAMFILES%\App" with oldValue "%ProgramFiles%",
        /// newValue "C:\Program Files" and IgnoreCase gives "C:\Program Files\App". str comes back
        /// unchanged when it or oldValue is empty, or when both values compare equal.
        /// </summary>
        private string Replace(string str, string oldValue, string newValue, StringComparison comparisonType)
        {
            // A null replacement deletes the matches.
            newValue = newValue ?? string.Empty;
            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(oldValue) || oldValue.Equals(newValue, comparisonType))
            {
                return str;
            }
            int loc;
            while ((loc = str.IndexOf(oldValue, 0, comparisonType)) != -1)
            {
                str = str.Remove(loc, oldValue.Length).Insert(loc, newValue);
            }
            return str;
        }

        /// <summary>
        /// Expands a path or command line for the given bitness. In each tuple, Item1 is the token
        /// to find, Item2 the 32-bit mapping and Item3 the 64-bit mapping built on %ProgramW6432%.
        /// Each mapping is expanded in the session environment and substituted before the general
        /// expansion. If an exception occurs, value is returned with the substitutions already made
        /// up to that point.
        /// </summary>
        public string ResolveEnvVar(string value, bool is64Bit)
        {
            try
            {
                var realEnvVarMap = new List<Tuple<string, string, string>>();
                realEnvVarMap.Add(new Tuple<string, string, string>("%ProgramFiles%", "%ProgramFiles%", "%ProgramW6432%"));
                realEnvVarMap.Add(
                    new Tuple<string, string, string>("%CommonProgramFiles%", "%ProgramFiles%\\Common Files",
                        "%ProgramW6432%\\Common Files"));

                foreach (var tuple in realEnvVarMap)
                {
                    // Example: with is64Bit true, %CommonProgramFiles% becomes the expansion of
                    // "%ProgramW6432%\Common Files"; with false, it becomes the expansion of
                    // "%ProgramFiles%\Common Files".
                    var mapped = is64Bit ? tuple.Item3 : tuple.Item2;
                    var mappedExpanded = UserModeHelperBackend.ExpandEnvironmentVariables(mapped);
                    var currentExpanded = Replace(value, tuple.Item1, mappedExpanded,
                        StringComparison.InvariantCultureIgnoreCase);
                    Log.Spam(LogModule.TiSysMon, "Resolve: " + value + " 64bit: " + is64Bit + " expand: " + tuple.Item1 + " mapped: " + mapped + " expanded " + mappedExpanded + " -> " + currentExpanded);
                    value = currentExpanded;
                }
                // The remaining variables are expanded with the user session's environment, after
                // the mapped ones have been replaced.
                return UserModeHelperBackend.ExpandEnvironmentVariables(value);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.TiSysMon, string.Format("Cannot resolve env vars for {0}: {1}", value, ex.Message));
                return value;
            }
        }

        /// <summary>
        /// Checks existence with environment expansion enabled by the second argument, and logs the
        /// result at spam level.
        /// </summary>
        public bool FileIsValidItem(string fileName)
        {
            var exists = FileSystemBackend.FileExistsEnv(fileName, true);
            Log.Spam(LogModule.TiSysMon, "Item exists: " + exists + " @ " + fileName);
            return exists;
        }

        /// <summary>
        /// Reads a .lnk target on a separate STA thread, the apartment that shell COM objects
        /// expect, and waits at most ten seconds. The locals start as the inputs, so on failure or
        /// timeout the shortcut path and the caller's arguments are kept. The result still passes
        /// through ResolveEnvVar with the OS bitness.
        /// </summary>
        private string FileGetShortcutItemTarget(string shortcutPath, ref string arguments)
        {
            String paramsShortcutPath = shortcutPath;
            String paramsArguments = arguments;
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
                        Log.Error(LogModule.TiSysMon, string.Format("Cannot get shortcut target for {0}: {1}", shortcutPath, ex.Message));
                    }
                });
                // The apartment state has to be set before Start; it cannot be changed once the
                // thread runs.
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                // The bool that Join returns is not checked; after the wait, the method goes on
                // with whatever the locals hold.
                thread.Join(TimeSpan.FromSeconds(10));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.TiSysMon, string.Format("Cannot get shortcut target for {0}: {1}", shortcutPath, ex.Message));
            }
            // arguments is always written back, with the caller's original value when nothing was
            // read.
            arguments = paramsArguments;
            return ResolveEnvVar(paramsShortcutPath, Environment.Is64BitOperatingSystem);
        }

        /// <summary>
        /// Only names ending in .lnk are dereferenced. Other files, and shortcuts whose target
        /// comes back empty, count as their own target.
        /// </summary>
        private string FileGetItemTarget(string fileName, ref string arguments)
        {
            if (fileName.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
            {
                var existsTarget = FileGetShortcutItemTarget(fileName, ref arguments);
                if (!string.IsNullOrEmpty(existsTarget))
                {
                    return existsTarget;
                }
                else
                {
                    return fileName;
                }
            }
            return fileName;
        }

        /// <summary>
        /// True when the caller already marks the whole location as Disabled or, with
        /// checkMsconfig, when MsconfigStartup lists a link entry of that name. IsWow64 is false
        /// for links. The || short-circuits, so MsconfigStartup is not created when neither test
        /// needs it.
        /// </summary>
        private bool FileIsDisabled(BootStoreItemState currentState, bool checkMsconfig, string fileName,
            bool forCurrentUser)
        {
            return currentState == BootStoreItemState.Disabled ||
                   (checkMsconfig &&
                    GetMsConfigStartup()
                        .IsEntryDisabled(new MsconfigItemInfo
                        {
                            EntityType = MscEntityType.Link,
                            Name = fileName,
                            UserName = forCurrentUser ? _currentUserName : string.Empty,
                            IsWow64 = false
                        }));
        }

        /// <summary>
        /// Lists every file under location recursively and builds one item per file. It skips
        /// desktop.ini and, when checkBlacklisted is set, any file whose own path or resolved
        /// target matches. currentState is the state of the whole folder, and an msconfig hit
        /// lowers a single item to Disabled. An empty folder yields an empty list.
        /// </summary>
        private List<IFileStartupItem> SearchFileCustomFolder(string location, BootStoreItemState currentState, bool forCurrentUser, bool checkDisabled, bool checkBlacklisted)
        {
            Log.Info(LogModule.TiSysMon, string.Format("Searching for startup file items in \"{0}\"...", location), false);

            var fInfos = FileSystemBackend.GetFiles(location, "*", SearchOption.AllDirectories);
            if (!fInfos.Any())
            {
                return new List<IFileStartupItem>();
            }

            var listResult = new List<IFileStartupItem>(fInfos.Count());

            foreach (var fileInfo in fInfos)
            {
                var detailsFileName = fileInfo.Name;
                // desktop.ini holds folder display settings, not a program to start.
                if (detailsFileName.ToLowerInvariant().Equals("desktop.ini"))
                {
                    continue;
                }

                if (checkBlacklisted && IsBlacklisted(fileInfo.FullName))
                {
                    continue;
                }

                // The title is the file name without its extension; "Tool.lnk" gives "Tool".
                var title = Path.ChangeExtension(detailsFileName, null);
                var arguments = string.Empty;
                var target = FileGetItemTarget(fileInfo.FullName, ref arguments);
                var publisher = FileSystemBackend.GetFilePublisher(target);
                // The msconfig lookup uses the bare file name, not the full path.
                var isDisabled = FileIsDisabled(currentState, checkDisabled, detailsFileName, forCurrentUser);
                var isValid = FileIsValidItem(target);
                var currentStateForList = isDisabled ? BootStoreItemState.Disabled : currentState;
                // A second check on the resolved target, because a shortcut's own path may not
                // contain the name that its target does.
                if (checkBlacklisted && IsBlacklisted(target))
                {
                    continue;
                }

                // ItemFileName always points into the live Startup or Common Startup folder, even
                // for delay-folder files. BackupFile holds the real delay-folder path and is empty
                // for live items. IconFileName and TargetFileName fall back to the file itself
                // when the target does not exist.
                var fileStartupItem = new FileStartupItem
                {
                    Title = title,
                    Publisher = string.IsNullOrEmpty(publisher) ? "STR_UNKNOWN" : publisher,
                    IsValid = isValid,
                    IsSystem = false,
                    CurrentState = currentStateForList,
                    RecommendedState = isDisabled ? BootStoreItemState.Disabled : BootStoreItemState.RecommendedDisabled,
                    IconFileName = isValid ? target : fileInfo.FullName,
                    ItemFileName =
                        Path.Combine(
                            forCurrentUser
                                ? UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.Startup)
                                : UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.CommonStartup),
                            detailsFileName),
                    TargetFileName = isValid ? target : fileInfo.FullName,
                    BackupFile = (location.EndsWith("Delay Load for ALL", StringComparison.InvariantCultureIgnoreCase) || location.EndsWith("Delay Load for Current", StringComparison.InvariantCultureIgnoreCase)) ? fileInfo.FullName : string.Empty,
                    CmdArgs = arguments,
                    UserName = forCurrentUser ? _currentUserName : string.Empty
                };
                Log.Spam(LogModule.TiSysMon, string.Format("Found startup file item \"{0}\" bf {1} ca {2} cs {3} if {4} is {5} iv {6} in {7} os {8} p {9} rs {10} tf {11} t {12} u {13}", fileInfo, fileStartupItem.BackupFile, fileStartupItem.CmdArgs, fileStartupItem.CurrentState, fileStartupItem.IconFileName, fileStartupItem.IsSystem, fileStartupItem.IsValid, fileStartupItem.ItemFileName, fileStartupItem.OptimizedState, fileStartupItem.Publisher, fileStartupItem.RecommendedState, fileStartupItem.TargetFileName, fileStartupItem.Title, fileStartupItem.UserName));

                listResult.Add(fileStartupItem);
            }

            Log.Spam(LogModule.TiSysMon, string.Format("Done searching for startup file items in \"{0}\"...", location));

            return listResult;
        }

        /// <summary>
        /// Builds items for the link entries that MsconfigStartup reports as disabled, for the
        /// session user or for all users (empty user name). Entries without a Command are skipped.
        /// The command is expanded as 32-bit and cut to its executable for the publisher and
        /// existence checks. TargetFileName keeps the raw command.
        /// </summary>
        private List<IFileStartupItem> FileSearchDisabledMsConfigEntries(bool forCurrentUser)
        {
            var userName = forCurrentUser ? _currentUserName : string.Empty;
            var remList = GetMsConfigStartup().GetDisabledItemsList(MscEntityType.Link, userName);
            if (!remList.Any())
            {
                return new List<IFileStartupItem>();
            }

            var listResult = new List<IFileStartupItem>(remList.Count());

            foreach (var msconfigItemInfo in remList)
            {
                if (msconfigItemInfo.Command == null)
                {
                    continue;
                }
                var realCommandLine = ResolveEnvVar(msconfigItemInfo.Command, false);

                if (IsBlacklisted(msconfigItemInfo.Name) || IsBlacklisted(realCommandLine))
                {
                    continue;
                }

                var realCommand = FileUtils.GetCmdTarget(realCommandLine);
                var publisher = FileSystemBackend.GetFilePublisher(realCommand);
                var exists = FileSystemBackend.FileExistsEnv(realCommand, true);
                Log.Spam(LogModule.TiSysMon,
                    string.Format("Found startup msconfig item \"{0}\"", msconfigItemInfo.Name));

                listResult.Add(new FileStartupItem
                {
                    Title = msconfigItemInfo.Name,
                    Publisher = string.IsNullOrEmpty(publisher) ? "STR_UNKNOWN" : publisher,
                    IsValid = exists,
                    IsSystem = false,
                    CurrentState = BootStoreItemState.Disabled,
                    RecommendedState = BootStoreItemState.Disabled,
                    IconFileName = realCommand,
                    ItemFileName = msconfigItemInfo.Path,
                    BackupFile = msconfigItemInfo.BackupFile,
                    TargetFileName = msconfigItemInfo.Command,
                    CmdArgs = string.Empty,
                    UserName = forCurrentUser ? _currentUserName : string.Empty
                });
            }

            return listResult;
        }

        /// <summary>
        /// Only the per-user Startup folder counts as forCurrentUser, and any other folder is
        /// treated as all-users. Items start as Enabled, with the msconfig and blacklist checks on.
        /// </summary>
        private List<IFileStartupItem> SearchFileSpecialFolder(Environment.SpecialFolder folder)
        {
            var location = UserModeHelperBackend.GetShlVar(folder);
            return SearchFileCustomFolder(location, BootStoreItemState.Enabled, folder == Environment.SpecialFolder.Startup, true, true);
        }

        /// <summary>
        /// Delay folders sit under the app-data root from StartupDefinitions. The per-user root is
        /// expanded in the session environment, the shared root in this process's environment. Both
        /// checks are off, so every file there is listed with the given state.
        /// </summary>
        private List<IFileStartupItem> SearchFileSpeedupFolder(string folder, BootStoreItemState state, bool currentUser)
        {
            var location = currentUser ? UserModeHelperBackend.ExpandEnvironmentVariables(StartupDefinitions.GetAppData(true)) : Environment.ExpandEnvironmentVariables(StartupDefinitions.GetAppData(false));
            return SearchFileCustomFolder(Path.Combine(location, folder), state, currentUser, false, false);
        }
        
        /// <summary>
        /// Entry point for file items. It sets the session and caches its user name before any
        /// search, because the per-user searches and the UserName fields read _currentUserName.
        /// Results come in this order: all-users Startup folder, all-users delay folder, all-users
        /// msconfig entries, then the same three for the session user.
        /// </summary>
        public List<IFileStartupItem> FindFileItems(int sessionId)
        {
            if (null == UserModeHelperBackend)
            {
                Log.Error(LogModule.TiSysMon, "can't scan for file boot items: UserModeHelperBackend is null");
                return new List<IFileStartupItem>();
            }
            UserModeHelperBackend.SessionId = sessionId;
            _currentUserName = UserModeHelperBackend.GetUserName();

            var res = new List<IFileStartupItem>();
            
            res.AddRange(SearchFileSpecialFolder(Environment.SpecialFolder.CommonStartup));
            res.AddRange(SearchFileSpeedupFolder("Delay Load for ALL", BootStoreItemState.RecommendedDisabled, false));
            res.AddRange(FileSearchDisabledMsConfigEntries(false));
            
            res.AddRange(SearchFileSpecialFolder(Environment.SpecialFolder.Startup));
            res.AddRange(SearchFileSpeedupFolder("Delay Load for Current", BootStoreItemState.RecommendedDisabled, true));
            res.AddRange(FileSearchDisabledMsConfigEntries(true));

            return res;
        }

        /// <summary>
        /// Maps CurrentUser to HKEY_USERS\&lt;SID of the cached user&gt;, so the session user's
        /// hive is read rather than the process's own HKEY_CURRENT_USER. Other hives go through
        /// KeyRootToString with the enum value cast to uint.
        /// </summary>
        private string HiveToString(RegistryHive hive)
        {
            if (hive == RegistryHive.CurrentUser)
            {
                var sid = RegistryBackend.GetSidByUserName(_currentUserName);
                return Path.Combine("HKEY_USERS", sid);
            }
            else
            {
                return GlobalFunctions.KeyRootToString((uint)hive);
            }
        }

        /// <summary>
        /// Registry counterpart of FileIsDisabled. Machine-hive entries are looked up with an empty
        /// user name and other hives with the cached user, and the view flag is passed as IsWow64.
        /// </summary>
        private bool RegistryIsDisabled(BootStoreItemState currentState, bool checkMsconfig, string fileName, RegistryHive hive, bool is64Bit)
        {
            return currentState == BootStoreItemState.Disabled || (checkMsconfig && GetMsConfigStartup().IsEntryDisabled(new MsconfigItemInfo() { EntityType = MscEntityType.Registry, Name = fileName, UserName = (hive == RegistryHive.LocalMachine) ? string.Empty : _currentUserName, IsWow64 = is64Bit }));
        }

        /// <summary>
        /// Reads every value name under hive\subKey in the chosen view and makes one item per
        /// string value. Values that do not read as a string are skipped. Value keeps the raw data,
        /// while IconFileName uses the expanded executable. Key drops a trailing delayed subkey, so
        /// delayed items point at their parent Run key.
        /// </summary>
        private List<IRegistryStartupItem> RegistrySearchCustomEntries(RegistryHive hive, string subKey, bool is64Bit, BootStoreItemState currentState, bool checkBlacklisted, bool checkDisabled)
        {
            var location = Path.Combine(HiveToString(hive), subKey);
            Log.Info(LogModule.TiSysMon, "Search in " + location, false);

            var itemNames = RegistryBackend.GetValueNames(string.Empty, location, is64Bit);
            var resultList = new List<IRegistryStartupItem>(itemNames.Count);

            foreach (var itemName in itemNames)
            {
                // The as-cast turns non-string data, such as DWORD values, into null, which the
                // next check skips.
                var dataValue = RegistryBackend.GetValue(location, itemName, null, is64Bit) as string;
                if (dataValue == null)
                {
                    continue;
                }
                var resolvedData = ResolveEnvVar(dataValue, is64Bit);
                Log.Verbose(LogModule.TiSysMon, "Value: " + itemName + ": " + dataValue + " expand: " + resolvedData);
                if (checkBlacklisted && ((IsBlacklisted(itemName) || (IsBlacklisted(resolvedData)))))
                {
                    continue;
                }
                var realCommand = FileUtils.GetCmdTarget(resolvedData);
                var publisher = FileSystemBackend.GetFilePublisher(realCommand);
                var exists = FileSystemBackend.FileExistsEnv(realCommand, true);
                var isDisabled = RegistryIsDisabled(currentState, checkDisabled, itemName, hive, is64Bit);
                var currentStateForList = isDisabled ? BootStoreItemState.Disabled : currentState;
                Log.Spam(LogModule.TiSysMon,
                    string.Format("Found startup registry item \"{0}\" @ \"{1}\" valid: {2}", itemName, realCommand,
                        exists));

                resultList.Add(new RegistryStartupItem
                {
                    Title = itemName,
                    Publisher = string.IsNullOrEmpty(publisher) ? "STR_UNKNOWN" : publisher,
                    IsValid = exists,
                    IsSystem = false,
                    CurrentState = currentStateForList,
                    RecommendedState = isDisabled ? BootStoreItemState.Disabled : BootStoreItemState.RecommendedDisabled,
                    IconFileName = realCommand,
                    Key = RemoveSpecialKeys(location.TrimEnd('\\')),
                    Value = dataValue,
                    UserName = (hive == RegistryHive.LocalMachine) ? string.Empty : _currentUserName,
                    IsWow64 = is64Bit
                });
            }

            return resultList;
        }

        /// <summary>
        /// Returns the parent key when keyName ends with the delayed subkey name and contains a
        /// backslash: "...\Run\&lt;delayed&gt;" gives "...\Run". Any other name is returned
        /// unchanged. EndsWith here uses the current culture's comparison.
        /// </summary>
        private string RemoveSpecialKeys(string keyName)
        {
            if (string.IsNullOrWhiteSpace(keyName) || (!keyName.EndsWith(StartupDefinitions.RegistryOptimizerDelayed) || !keyName.Contains('\\')))
            {
                return keyName;
            }
            return keyName.Substring(0, keyName.LastIndexOf('\\'));
        }

        /// <summary>
        /// Live Run values are listed as Enabled, with the blacklist and msconfig checks on.
        /// </summary>
        private List<IRegistryStartupItem> RegistrySearchRunEntries(RegistryHive hive, bool is64Bit)
        {
            var subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            return RegistrySearchCustomEntries(hive, subKey, is64Bit, BootStoreItemState.Enabled, true, true);
        }

        /// <summary>
        /// Values in the delayed subkey of Run are listed as RecommendedDisabled, with both checks
        /// off.
        /// </summary>
        private List<IRegistryStartupItem> RegistrySearchDelayedEntries(RegistryHive hive, bool is64Bit)
        {
            var subKey = Path.Combine(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", StartupDefinitions.RegistryOptimizerDelayed);
            return RegistrySearchCustomEntries(hive, subKey, is64Bit, BootStoreItemState.RecommendedDisabled, false, false);
        }

        /// <summary>
        /// Registry counterpart of FileSearchDisabledMsConfigEntries. Key is rebuilt as the
        /// standard Run path, either under HKEY_USERS\&lt;SID&gt; taken from the entry's own
        /// UserName or under HKEY_LOCAL_MACHINE.
        /// </summary>
        private List<IRegistryStartupItem> RegistrySearchDisabledMsConfigEntries(bool forCurrentUser)
        {
            var userName = forCurrentUser ? _currentUserName : string.Empty;
            var remList = GetMsConfigStartup().GetDisabledItemsList(MscEntityType.Registry, userName);
            if (remList == null || !remList.Any())
            {
                return new List<IRegistryStartupItem>();
            }

            var listResult = new List<IRegistryStartupItem>(remList.Count());

            foreach (var msconfigItemInfo in remList)
            {
                if (msconfigItemInfo.Command == null)
                {
                    continue;
                }
                var realCommandLine = ResolveEnvVar(msconfigItemInfo.Command, false);

                if (IsBlacklisted(msconfigItemInfo.Name) || IsBlacklisted(realCommandLine))
                {
                    continue;
                }

                var realCommand = FileUtils.GetCmdTarget(realCommandLine);
                var publisher = FileSystemBackend.GetFilePublisher(realCommand);
                var exists = FileSystemBackend.FileExistsEnv(realCommand, true);
                // IsWow64 is true only on a 64-bit OS and only when the entry's Path starts with
                // the machine SOFTWARE\Microsoft prefix.
                var x64 = Environment.Is64BitOperatingSystem && msconfigItemInfo.Path.StartsWith(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft", StringComparison.InvariantCultureIgnoreCase);
                var location = forCurrentUser ? Path.Combine(Registry.Users.Name, RegistryBackend.GetSidByUserName(msconfigItemInfo.UserName), @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run") :
                                                Path.Combine(Registry.LocalMachine.Name, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                Log.Spam(LogModule.TiSysMon, string.Format("Found startup msconfig item \"{0}\"", msconfigItemInfo.Name));

                listResult.Add(new RegistryStartupItem
                {
                    Title = msconfigItemInfo.Name,
                    Publisher = string.IsNullOrEmpty(publisher) ? "STR_UNKNOWN" : publisher,
                    IsValid = exists,
                    IsSystem = false,
                    CurrentState = BootStoreItemState.Disabled,
                    RecommendedState = BootStoreItemState.Disabled,
                    IconFileName = realCommand,
                    Key = location,
                    Value = msconfigItemInfo.Command,
                    UserName = forCurrentUser ? _currentUserName : string.Empty,
                    IsWow64 = x64
                });
            }

            return listResult;
        }

        /// <summary>
        /// Entry point for registry items, with the same session setup as FindFileItems. Order:
        /// machine Run, machine delayed, machine msconfig, then the user's Run, delayed and
        /// msconfig entries, all with is64Bit false. On a 64-bit OS the machine Run and delayed
        /// keys are read again with is64Bit true; the user hive is read once.
        /// </summary>
        public List<IRegistryStartupItem> FindRegistryItems(int sessionId)
        {
            if (null == UserModeHelperBackend)
            {
                Log.Error(LogModule.TiSysMon, "can't scan for registry boot items: UserModeHelperBackend is null");
                return new List<IRegistryStartupItem>();
            }
            UserModeHelperBackend.SessionId = sessionId;
            _currentUserName = UserModeHelperBackend.GetUserName();

            var res = new List<IRegistryStartupItem>();
            
            res.AddRange(RegistrySearchRunEntries(RegistryHive.LocalMachine, false));
            res.AddRange(RegistrySearchDelayedEntries(RegistryHive.LocalMachine, false));
            res.AddRange(RegistrySearchDisabledMsConfigEntries(false));
            
            res.AddRange(RegistrySearchRunEntries(RegistryHive.CurrentUser, false));
            res.AddRange(RegistrySearchDelayedEntries(RegistryHive.CurrentUser, false));
            res.AddRange(RegistrySearchDisabledMsConfigEntries(true));

            if (Environment.Is64BitOperatingSystem)
            {
                res.AddRange(RegistrySearchRunEntries(RegistryHive.LocalMachine, true));
                res.AddRange(RegistrySearchDelayedEntries(RegistryHive.LocalMachine, true));
            }

            return res;
        }

        /// <summary>
        /// Lists scheduled tasks that have at least one boot, logon or matching event trigger. It
        /// skips tasks whose principal logs on with a stored password and tasks whose publisher
        /// contains the fixed name also used by IsBlacklisted. Each task is handled in its own try,
        /// so a bad definition is logged and skipped. If enumerating the tasks fails, the items
        /// collected so far are returned. The task XML goes into SystemRestore.
        /// </summary>
        public List<ISchedulerStartupItem> FindSchedulerItems()
        {
            var ret = new List<ISchedulerStartupItem>();
            try
            {
                foreach (var task in TaskSchedulerBackend.GetAllTasks())
                {
                    try
                    {
                        // Disabled startup triggers still pass this filter; TaskIsDisabled takes
                        // them into account when states are computed.
                        if (task.Definition.Principal.LogonType == TaskLogonType.Password
                            || task.Definition.Principal.LogonType == TaskLogonType.InteractiveTokenOrPassword
                            || !task.Definition.Triggers.Any(TriggerIsStartupType))
                        {
                            Log.Verbose(LogModule.TiSysMon, "Skipping scheduled task " + task.Name);
                            continue;
                        }

                        Log.Verbose(LogModule.TiSysMon, "Getting details for task " + task.Name);

                        var publisher = SchedulerGetPublisher(task);
                        if (publisher.ToLower().Contains("dalrotia"))
                        {
                            continue;
                        }

                        var iconFileName = SchedulerGetTargetFile(task);
                        var isSystem = SchedulerGetIsSystem(task);
                        Log.Verbose(LogModule.TiSysMon, "Creating new startup item for task " + task.Name);
                        ret.Add(new SchedulerStartupItem
                        {
                            Title = task.Name,
                            Publisher = publisher,
                            Description = task.Definition.RegistrationInfo.Description ?? string.Empty,
                            IconFileName = string.IsNullOrWhiteSpace(iconFileName) ? _iconFileName : iconFileName,
                            CurrentState = SchedulerGetCurrentState(task),
                            RecommendedState = SchedulerGetRecommendedState(task, isSystem),
                            IsSystem = isSystem,
                            IsValid = SchedulerGetIsValid(task),
                            Path = task.Path,
                            TargetFileName = iconFileName,
                            TargetArgs = SchedulerGetTargetArgs(task),
                            SystemRestore = task.Xml ?? string.Empty
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.TiSysMon,
                            "Error getting details for scheduler entry: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.TiSysMon, "Error getting scheduler entries: " + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// The publisher is the task's Author when that has visible text; otherwise it is the name
        /// of the task's innermost folder.
        /// </summary>
        private static string SchedulerGetPublisher(Microsoft.Win32.TaskScheduler.Task task)
        {
            if (task == null)
            {
                return "";
            }
            
            var publisher = task.Definition.RegistrationInfo?.Author ?? "";
            if (!string.IsNullOrWhiteSpace(publisher))
            {
                return publisher;
            }

            return SchedulerGetPublisherFromPath(task);
        }

        /// <summary>
        /// Cuts the task name off the path, then strips leading segments up to each backslash until
        /// one folder name is left. Example: "\Vendor\Updater\Task" becomes "\Vendor\Updater", then
        /// "Vendor\Updater", then "Updater". A root task "\Task" leaves an empty string and gives
        /// "STR_UNKNOWN".
        /// </summary>
        private static string SchedulerGetPublisherFromPath(Microsoft.Win32.TaskScheduler.Task task)
        {
            var path = task.Path;
            path = path.Substring(0, path.LastIndexOf("\\", StringComparison.Ordinal));
            while (path.Count(c => c == '\\') > 0)
            {
                path = path.Substring(path.IndexOf("\\", StringComparison.Ordinal) + 1,
                    path.Length - (path.IndexOf("\\", StringComparison.Ordinal) + 1));
            }
            
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }
            return "STR_UNKNOWN";
        }

        /// <summary>
        /// Returns the arguments of the task's execute action. It uses the same selection as
        /// SchedulerGetTargetFile, so path and arguments describe one action.
        /// </summary>
        private string SchedulerGetTargetArgs(Microsoft.Win32.TaskScheduler.Task task)
        {
            if (task == null)
            {
                return "";
            }

            // With two or more execute actions there is no single target, so the result is empty.
            if (task.Definition.Actions.Count(a => a.ActionType == TaskActionType.Execute) > 1)
            {
                return "";
            }

            var entry = task.Definition.Actions.FirstOrDefault(a => a.ActionType == TaskActionType.Execute && !string.IsNullOrWhiteSpace((a as ExecAction)?.Path)) as ExecAction;
            return entry?.Arguments ?? "";
        }

        /// <summary>
        /// Builds the full path of the single execute action. Quotes are trimmed, the working
        /// directory is joined in when set, FileUtils.GetFullFileName normalises the result, and it
        /// is expanded in the session environment. Path.Combine returns a rooted action path as is,
        /// so the working directory only applies to relative paths.
        /// </summary>
        private string SchedulerGetTargetFile(Microsoft.Win32.TaskScheduler.Task task)
        {
            if (task == null)
            {
                return "";
            }

            if (task.Definition.Actions.Count(a => a.ActionType == TaskActionType.Execute) > 1)
            {
                return "";
            }

            var entry =
                task.Definition.Actions.FirstOrDefault(
                    a => a.ActionType == TaskActionType.Execute && !string.IsNullOrWhiteSpace((a as ExecAction)?.Path)) as ExecAction;

            if (entry == null)
            {
                return "";
            }

            var path = entry.Path ?? "";
            path = path.Trim('"');
            if (!string.IsNullOrWhiteSpace(entry.WorkingDirectory))
            {
                path = Path.Combine(entry.WorkingDirectory.Trim('"'), path);
            }

            path = FileUtils.GetFullFileName(path);
            return UserModeHelperBackend.ExpandEnvironmentVariables(path);
        }

        /// <summary>
        /// A task is valid when any execute action's resolved path exists, or when it has any COM
        /// handler, e-mail or message action; those three count as valid without a check. A task
        /// with no actions is valid.
        /// </summary>
        private bool SchedulerGetIsValid(Microsoft.Win32.TaskScheduler.Task task)
        {
            if (task == null)
            {
                return false;
            }

            if (task.Definition.Actions.Count == 0)
            {
                return true;
            }

            // start an app
            bool resultExec = false;
            foreach (
                var entryExec in
                    task.Definition.Actions.Where(a => a.ActionType == TaskActionType.Execute))
            {
                var path = (entryExec as ExecAction)?.Path ?? "";
                path = path.Trim('"');
                if (!string.IsNullOrWhiteSpace((entryExec as ExecAction)?.WorkingDirectory))
                {
                    path = Path.Combine((entryExec as ExecAction)?.WorkingDirectory, path);
                }

                path = FileUtils.GetFullFileName(path);
                path = UserModeHelperBackend.ExpandEnvironmentVariables(path);

                // The results are ORed, so one existing target is enough.
                resultExec = resultExec || FileSystemBackend.FileExistsEnv(path, true);
            }

            // call a COM handler
            bool resultCom = false;
            foreach (var entryCom in task.Definition.Actions.Where(a => a.ActionType == TaskActionType.ComHandler))
            {
                var com = entryCom as ComHandlerAction;
                Log.Warning(LogModule.TiSysMon, "SchedulerGetIsValid: ComHandler is not supported yet");
                resultCom = true;
            }

            // send an e-mail message
            bool resultEmail = false;
            foreach (var entryEmail in task.Definition.Actions.Where(a => a.ActionType == TaskActionType.SendEmail))
            {
                var com = entryEmail as EmailAction;
                Log.Warning(LogModule.TiSysMon, "SchedulerGetIsValid: SendEmail is not supported yet");
                resultEmail = true;
            }

            // display a message
            bool resultMessage = false;
            foreach (
                var entryMsg in task.Definition.Actions.Where(a => a.ActionType == TaskActionType.ShowMessage))
            {
                var com = entryMsg as ShowMessageAction;
                Log.Warning(LogModule.TiSysMon, "SchedulerGetIsValid: ShowMessage is not supported yet");
                resultMessage = true;
            }

            return resultExec || resultCom || resultEmail || resultMessage;
        }

        /// <summary>
        /// Tasks under the "\Microsoft\Windows" folder count as system tasks. StartsWith here is
        /// case-sensitive and uses the current culture.
        /// </summary>
        private static bool SchedulerGetIsSystem(Microsoft.Win32.TaskScheduler.Task task)
        {
            return task != null && task.Path.StartsWith("\\Microsoft\\Windows");
        }

        /// <summary>
        /// Disabled tasks are recommended Disabled. System tasks are recommended in their current
        /// state, so no change is suggested for them, and all others are recommended
        /// RecommendedDisabled.
        /// </summary>
        private BootStoreItemState SchedulerGetRecommendedState(Microsoft.Win32.TaskScheduler.Task task, bool isSystem)
        {
            if (TaskIsDisabled(task))
            {
                return BootStoreItemState.Disabled;
            }

            return isSystem ? SchedulerGetCurrentState(task) : BootStoreItemState.RecommendedDisabled;
        }

        /// <summary>
        /// Enabled startup triggers that expose a delay decide whether the task counts as already
        /// delayed, and any one delay under the threshold cancels that. With a threshold of 5,
        /// triggers delayed 10 and 2 minutes give Enabled, and a single 10-minute delay gives
        /// RecommendedDisabled. Triggers without ITriggerDelay leave the flag alone. RunOnlyIfIdle
        /// also yields RecommendedDisabled.
        /// </summary>
        private BootStoreItemState SchedulerGetCurrentState(Microsoft.Win32.TaskScheduler.Task task)
        {
            if (TaskIsDisabled(task))
            {
                return BootStoreItemState.Disabled;
            }
            bool hasDelay = false;
            foreach (var trigger in task.Definition.Triggers)
            {
                if (trigger.Enabled && TriggerIsStartupType(trigger))
                {
                    var delay = trigger as ITriggerDelay;
                    if (delay != null)
                    {
                        if (delay.Delay < TimeSpan.FromMinutes(GetDelayTimeInMin()))
                        {
                            hasDelay = false;
                            break;
                        }
                        hasDelay = true;
                    }
                }
            }

            return hasDelay || task.Definition.Settings.RunOnlyIfIdle
                ? BootStoreItemState.RecommendedDisabled
                : BootStoreItemState.Enabled;
        }

        /// <summary>
        /// Reads the minutes threshold from the BootOptimizer settings section, with a default of
        /// "5", and caches it in _delayInMin.
        /// </summary>
        private double GetDelayTimeInMin()
        {
            if (_delayInMin < 0)
            {
                // TryParse writes 0 when it fails. 0 is not below zero, so the failed read stays
                // cached and no trigger delay counts as shorter than the threshold.
                int.TryParse(SettingsService.GetValue(new SettingsGetArgs
                {
                    Section = "BootOptimizer",
                    Key = "TaskSchedulerDelayTimeInMin",
                    Default = "5"
                }).Value, out _delayInMin);
            }

            return _delayInMin;
        }

        /// <summary>
        /// A task counts as disabled when its settings or its state say disabled, or when none of
        /// its triggers is both enabled and a startup type. A null task does not count as disabled.
        /// </summary>
        private static bool TaskIsDisabled(Microsoft.Win32.TaskScheduler.Task task)
        {
            return task != null && (!task.Definition.Settings.Enabled || task.State == TaskState.Disabled
                    || !task.Definition.Triggers.Any(IsEnabledStartupTrigger()));
        }

        /// <summary>
        /// Boot and logon triggers always qualify. Event triggers qualify when their subscription
        /// text contains "User32" and one of the listed event ID strings. All other trigger types
        /// return false.
        /// </summary>
        public static bool TriggerIsStartupType(Trigger trigger)
        {
            switch (trigger.TriggerType)
            {
                case TaskTriggerType.Boot:
                case TaskTriggerType.Logon:
                    return true;
                case TaskTriggerType.Event:
                    var eventTrigger = trigger as EventTrigger;
                    if (eventTrigger != null)
                    {
                        if (eventTrigger.Subscription.Contains("User32") &&
                            (eventTrigger.Subscription.Contains("EventID=12") ||
                            eventTrigger.Subscription.Contains("EventID=6005") ||
                            eventTrigger.Subscription.Contains("EventID=6013")))
                        {
                            return true;
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// The predicate used by TaskIsDisabled: TriggerIsStartupType plus the trigger's own
        /// Enabled flag.
        /// </summary>
        private static Func<Trigger, bool> IsEnabledStartupTrigger()
        {
            return t => t.Enabled && TriggerIsStartupType(t);
        }

        /// <summary>
        /// Returns the service key names whose Type is 16 or more, the Win32 service range as
        /// opposed to drivers, and whose Start is 2 (automatic) or 3 (manual). A missing Type reads
        /// as 0 and is excluded; a missing Start reads as -1 and is also excluded.
        /// </summary>
        public List<string> ServiceQuickSearch(bool wow64 = false)
        {
            var allServices = RegistryBackend.GetSubKeyNames("", @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", wow64);
            return allServices.Where(e =>
            {
                var retVal = false;
                var serviceType = 0;

                if (!string.IsNullOrWhiteSpace(e) && Convert.ToInt32(RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", e), "Type", 0, wow64)) >= 16)
                {
                    serviceType = Convert.ToInt32(RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", e), "Start", -1, wow64));
                    if (serviceType == 2 || serviceType == 3)
                    {
                        retVal = true;
                    }
                }

                return retVal;
            }).ToList();
        }

        /// <summary>
        /// Looks for ServiceDll first under the service's Parameters subkey and then under the
        /// service key itself, in the 64-bit view. It returns the first expanded path with visible
        /// text, or empty.
        /// </summary>
        private string ServiceGetSvcHostDllFileName(string serviceName)
        {
            String[] servicesGroupParams = { "Parameters", "" };
            foreach (var param in servicesGroupParams)
            {
                var value = RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", serviceName, param), "ServiceDll", "", true);
                var resolved = ResolveEnvVar(value as string, Environment.Is64BitOperatingSystem);
                if (!string.IsNullOrWhiteSpace(resolved))
                {
                    return resolved;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps each service whose ImagePath runs System32\svchost.exe with -k to its ServiceDll.
        /// Those services then report their DLL instead of the shared host executable. Services
        /// without a ServiceDll are left out.
        /// </summary>
        private Dictionary<string, string> ServiceLoadServiceDllList()
        {
            var dic = new Dictionary<string, string>();
            var subKeys = RegistryBackend.GetSubKeyNames("", @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", true);
            foreach (var subKey in subKeys)
            {
                var imagePath = (string)RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", subKey), "ImagePath", "", true);
                if (imagePath.IndexOf(@"\System32\svchost.exe -k", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    var svcHost = ServiceGetSvcHostDllFileName(subKey);
                    if (!string.IsNullOrWhiteSpace(svcHost))
                    {
                        dic.Add(subKey, svcHost);
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Finds the suffix that most often separates neighbouring service key names. When a name
        /// starts with the name just before it, the remainder is counted: ["Svc", "Svc_x", "Tmp",
        /// "Tmp_x"] counts "_x" twice. Only adjacent pairs are compared, so the result depends on
        /// the order GetSubKeyNames returns. The result is empty when no pair matches.
        /// </summary>
        private string ServiceGetShadowSuffix()
        {
            var subKeys = RegistryBackend.GetSubKeyNames("", @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", true);
            var dic = new Dictionary<string, int>();

            // find all keys with the same prefix and save the suffix in a dict
            for (var i = 0; i < subKeys.Count; i++)
            {
                if (i == 0)
                {
                    continue;
                }
                if (!subKeys[i].StartsWith(subKeys[i - 1]))
                {
                    continue;
                }
                var suffix = subKeys[i].Substring(subKeys[i - 1].Length);

                if (dic.ContainsKey(suffix))
                {
                    dic[suffix]++;
                }
                else
                {
                    dic.Add(suffix, 1);
                }
            }

            // find the suffix with the most hits
            if (dic.Any())
            {
                // On a tie, the ternary keeps the later pair in the dictionary's enumeration
                // order.
                return dic.Aggregate((a, b) => a.Value > b.Value ? a : b).Key;
            }

            return string.Empty;
        }

        /// <summary>
        /// For svchost services, returns the cached ServiceDll path, which is already expanded.
        /// Otherwise it reads ImagePath in the 64-bit view, falls back to the backup key in the
        /// default view when that is empty and checkBackup is set, and expands the result for the
        /// OS bitness. The result can be a full command line with arguments.
        /// </summary>
        public string ServiceGetImagePath(string serviceName, bool checkBackup = false)
        {
            if (_serviceDllList != null && _serviceDllList.ContainsKey(serviceName))
            {
                //this service does not have a direct link to an executable
                return _serviceDllList[serviceName];
            }

            var imagePath = RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", serviceName), "ImagePath", string.Empty, true) as string;

            if (string.IsNullOrEmpty(imagePath) && checkBackup)
            {
                imagePath = RegistryBackend.GetValue(Path.Combine(StartupDefinitions.RegistryKeyServicesBackup, serviceName), "ImagePath", string.Empty, false) as string;
            }

            return ResolveEnvVar(imagePath, Environment.Is64BitOperatingSystem);
        }

        /// <summary>
        /// Maps Start to a state. Automatic with DelayedAutostart 1 gives RecommendedDisabled,
        /// other automatic gives Enabled, Manual gives Manual and Disabled gives Disabled. Boot,
        /// System and any other value give Enabled. A missing Start reads as Automatic, and a read
        /// or cast error is logged and returns Enabled.
        /// </summary>
        private BootStoreItemState ServiceGetCurrentState(string serviceName)
        {
            try
            {
                var startValue = (ServiceStartMode)RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", serviceName), "Start", ServiceStartMode.Automatic, true);
                switch (startValue)
                {
                    case ServiceStartMode.Automatic:
                        return RegistryBackend.GetValue(Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", serviceName), "DelayedAutostart", 0, true).Equals(1) ? BootStoreItemState.RecommendedDisabled : BootStoreItemState.Enabled;
                    case ServiceStartMode.Manual:
                        return BootStoreItemState.Manual;
                    case ServiceStartMode.Disabled:
                        return BootStoreItemState.Disabled;
                    default:
                        return BootStoreItemState.Enabled;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.TiSysMon, "Unable to get current state for service " + serviceName + ": " + ex.Message);
                return BootStoreItemState.Enabled;
            }
        }

        /// <summary>
        /// When the path does not exist and has no extension, the check is retried with ".exe"
        /// appended.
        /// </summary>
        public bool ServiceIsValidItem(string fileName)
        {
            var doesPathExist = FileSystemBackend.FileExistsEnv(fileName, true);
            if (!doesPathExist && !string.IsNullOrWhiteSpace(fileName) && !Path.HasExtension(fileName))
            {
                //a rarely use case: service.ImagePath is just the executable, without extension
                fileName = fileName + ".exe";
                doesPathExist = FileSystemBackend.FileExistsEnv(fileName, true);
            }

            return doesPathExist;
        }

        /// <summary>
        /// Builds one item per service that ServicesBackend reports. It skips services with a
        /// blacklisted name, display name or target, and services whose registry key is missing.
        /// IsSystem is derived from the publisher.
        /// </summary>
        private List<IServiceStartupItem> ServiceSearchEntries()
        {
            var services = ServicesBackend.GetServices();
            if (!services.Any())
            {
                return new List<IServiceStartupItem>();
            }

            var listResult = new List<IServiceStartupItem>(services.Count());

            foreach (var serviceInfo in services)
            {
                if (IsBlacklisted(serviceInfo.DisplayName) || IsBlacklisted(serviceInfo.Name) || MarkedToRemove(serviceInfo.Name))
                {
                    continue;
                }

                var name = serviceInfo.Name;
                var isProtected = serviceInfo.IsShadowCopyProtected;

                // ImagePath may carry arguments, so GetCmdTarget reduces it to the executable
                // before the publisher and existence checks.
                var target = FileUtils.GetCmdTarget(ServiceGetImagePath(name));
                var publisher = FileSystemBackend.GetFilePublisher(target);
                var isValid = ServiceIsValidItem(target);
                var itemNewState = ServiceGetCurrentState(name);
                
                // item in blackslist - pass
                if (IsBlacklisted(target))
                {
                    continue;
                }

                Log.Spam(LogModule.TiSysMon, string.Format("Found startup service item \"{0}\"", name));

                listResult.Add(new ServiceStartupItem
                {
                    Title = serviceInfo.DisplayName,
                    Publisher = string.IsNullOrEmpty(publisher) ? "STR_UNKNOWN" : publisher,
                    IsValid = isValid,
                    IsSystem = IsSystem(publisher),
                    CurrentState = itemNewState,
                    RecommendedState = itemNewState == BootStoreItemState.Enabled ? BootStoreItemState.RecommendedDisabled : itemNewState,
                    IconFileName = target,
                    ItemName = name,
                    IsShadowCopyProtected = isProtected,
                });
            }

            return listResult;
        }

        /// <summary>
        /// True when the service's key is absent from the 64-bit registry view, even though
        /// ServicesBackend listed the service.
        /// </summary>
        private bool MarkedToRemove(string serviceName)
        {
            return !RegistryBackend.KeyExists("", Path.Combine(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services", serviceName), true);
        }

        /// <summary>
        /// Rebuilds the svchost DLL map and sets the backend's ShadowSuffix before listing, so
        /// ServiceGetImagePath sees this scan's map.
        /// </summary>
        public List<IServiceStartupItem> FindServiceItems(int sessionId)
        {
            _serviceDllList = ServiceLoadServiceDllList();
            ServicesBackend.ShadowSuffix = ServiceGetShadowSuffix();

            var res = new List<IServiceStartupItem>();
            res.AddRange(ServiceSearchEntries());

            return res;
        }
    }
}
