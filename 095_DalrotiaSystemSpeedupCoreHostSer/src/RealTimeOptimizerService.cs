/*
 * Backs the settings screens of a real-time optimizer. Each setting list is a registry subkey
 * under HKLM\SOFTWARE\Dalrotia\Speedup\RTO, with one binary value per process name holding that
 * process's icon bytes, and each list is mirrored in an in-memory list of names.
 * QueryRunningProcessList gathers the running process names in a job passed to TaskFactory.Start.
 * It caches their icons and keeps only names found in none of the mirrored lists, and
 * GetRunningProcessList returns that result once the busy flag has cleared. Live data is a single
 * double read from an 8-byte shared memory block while holding a global named mutex. Toggling
 * writes an Enabled DWORD and launches the optimizer executable that sits next to this assembly.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System;
using System.Diagnostics;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Domain.Business;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using Action = System.Action; // not the Task Scheduler's
    using Log = Dalrotia.Optimizer.Common.Tools.Log; // the calls below log with this Log's modules
    using ExclusionList = Dalrotia.SystemSpeedup.Core.Host.Services.RealTimeOptimizerExclusionList; // the call below names the exclusion list, which lacks it
    /// <summary>
    /// The two bool busy flags are the only guard against overlapping queries and toggles; callers
    /// see ErrorCurrentlyBusy or Running while one is set.
    /// </summary>
    internal class RealTimeOptimizerService : HostBaseService, IRealTimeOptimizerServiceHost
    {
        #region Private Members

        /// <summary>
        /// Built once per instance from winver.exe in the system directory; it is the icon used
        /// when a process path cannot be resolved or a name has no cached icon.
        /// </summary>
        private byte[] _defaultIcon =
            ShellIcon.GetIconBitmapBits(Path.Combine(Environment.SystemDirectory, "winver.exe"), 1);

        private static readonly string _rtoBaseKey = @"SOFTWARE\Dalrotia\Speedup\RTO";
        private const string _rootKey = "HKEY_LOCAL_MACHINE";

        /// <summary>
        /// Each of these lists holds plain process names; _regListsDict refers to these same
        /// instances, so changes made through the dictionary change the fields.
        /// </summary>
        private List<string> _userExcludeList = new List<string>();
        private List<string> _alwaysBoostList = new List<string>();
        private List<string> _alwaysThrottleList = new List<string>();
        private List<string> _boostNoThrottleList = new List<string>();
        private List<string> _hardcodedExcludeList = new List<string>();

        /// <summary>
        /// Each flag is set by the public method that starts its job and cleared inside that job;
        /// the status getters only read it.
        /// </summary>
        private bool _processQueryRunning;
        private bool _toggleOnOffRunning;

        /// <summary>
        /// These stay null if SetupSharedMemory throws, because the exception is only logged.
        /// </summary>
        private MemoryMappedFile _mmf;
        private MemoryMappedViewAccessor _accessor;
        private Mutex _mmfMutex;

        /// <summary>
        /// Holds names from the last running-process query that are in none of the lists, without
        /// duplicates when filled by the query.
        /// </summary>
        private List<string> _runningProcessList = new List<string>();
        /// <summary>
        /// Keyed by process name; entries are only ever added in this class, so an icon fetched
        /// once is reused for every later process with that name.
        /// </summary>
        private Dictionary<string, byte[]> _processIconsCache = new Dictionary<string, byte[]>();
        private Dictionary<RealTimeOptimizerSettingsLists, List<string>> _regListsDict;

        #endregion

        #region Imports

        /// <summary>
        /// With dwFlags 0 the path comes back in Win32 form; lpdwSize passes the buffer size in
        /// characters and returns the length written.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError=true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool QueryFullProcessImageName(
            [In] IntPtr hProcess,
            [In] uint dwFlags,
            [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpExeName,
            [In, Out, MarshalAs(UnmanagedType.U4)] ref uint lpdwSize);

        #endregion

        #region Injections

        /// <summary>
        /// Set by the Unity container through property injection after construction, so the
        /// constructor must not use it.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        #endregion

        #region Constructor

        public RealTimeOptimizerService()
        {
            // The hardcoded list is filled before being placed in the dictionary, and no registry
            // access happens here because RegistryBackend is not yet injected.
            LoadHardcodedExclusions();
            _regListsDict = new Dictionary<RealTimeOptimizerSettingsLists, List<string>>()
            {
                {RealTimeOptimizerSettingsLists.UserExcludeList, _userExcludeList},
                {RealTimeOptimizerSettingsLists.AlwaysBoostList, _alwaysBoostList},
                {RealTimeOptimizerSettingsLists.AlwaysThrottleList, _alwaysThrottleList},
                {RealTimeOptimizerSettingsLists.BoostNoThrottleList, _boostNoThrottleList},
                {RealTimeOptimizerSettingsLists.HardcodedExcludeList, _hardcodedExcludeList},
            };

            SetupSharedMemory();
        }

        private void SetupSharedMemory()
        {
            try
            {
                // Eight bytes is exactly one double, which is the only value read, at offset 0; if
                // another process already created a map with this name, it is opened instead.
                _mmf = MemoryMappedFile.CreateOrOpen("0E279632-BAF5-481A-B007-7EF42074781F", 8);
                _accessor = _mmf.CreateViewAccessor(0, 8);
            
                // Create Everyone FullControl security rule
                var everyoneRule = new MutexAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl, AccessControlType.Allow);
                // Granting Everyone full control lets processes running under other accounts open
                // and wait on the same mutex.
                var mutexSecurity = new MutexSecurity();
                mutexSecurity.AddAccessRule(everyoneRule);
            
                // The Global prefix makes the name visible across sessions; initiallyOwned false
                // means creating it takes no lock.
                _mmfMutex = new Mutex(false, "Global\\" + "Dalrotia.SystemSpeedup.RealTimeOptimizer.SharedMemoryMutex", out var createdNew,
                    mutexSecurity);
                Log.Spam(Optimizer.Common.Tools.LogModule.SpotLight, "Mutex & Shared Memory created");
            }
            catch (Exception ex)
            {
                Log.Warning(Optimizer.Common.Tools.LogModule.SpotLight, ex.Message);
            }
        }

        private void LoadHardcodedExclusions()
        {
            try
            {
                // An exception here is logged and leaves the hardcoded list holding whatever was
                // added before it.
                foreach (var item in ExclusionList.GetRealTimeOptimizerExclusions())
                {
                    _hardcodedExcludeList.Add(item);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(Optimizer.Common.Tools.LogModule.RealTimeOptimizerService, ex.Message);
            }
        }

        #endregion

        #region Public Service Methods (IRealTimeOptimizerServiceHost)

        public RealTimeOptimizerProcessListResponse GetProcessList(RealTimeOptimizerGetProcessListArgs args)
        {
            var res = new RealTimeOptimizerProcessListResponse()
            {
                List = args.Default,
                Response = EResponse.Ok,
            };

            // Hardcoded exclusions are not read from the registry; they come from memory, with
            // icons from the cache or the default.
            if (args.ListName == RealTimeOptimizerSettingsLists.HardcodedExcludeList)
            {
                res.List = GetRealTimeOptimizerSettingsListItems(_hardcodedExcludeList);
                return res;
            }

            // The enum name is also the registry subkey name, so UserExcludeList maps to
            // ...\RTO\UserExcludeList.
            if (!String.IsNullOrWhiteSpace(args.ListName.ToString()))
            {
                try
                {
                    // Clearing first makes the in-memory list match the registry exactly; if
                    // reading fails partway, it keeps only the names added before the failure. A
                    // name missing from the dictionary throws here, and the exception is logged at
                    // Info level.
                    _regListsDict[args.ListName].Clear();
                    var names = RegistryBackend.GetValueNames(_rootKey,
                        Path.Combine(_rtoBaseKey, args.ListName.ToString()));
                    // Names are sorted with the default string comparer, and items are appended to
                    // whatever res.List holds, which starts as args.Default.
                    foreach (var name in names.OrderBy(a => a))
                    {
                        _regListsDict[args.ListName].Add(name);
                        var item = new RealTimeOptimizerSettingsListItem(name,
                            RegistryHelper.ReadBinary(Path.Combine(_rootKey, _rtoBaseKey, args.ListName.ToString()),
                                name, new byte[]{}));
                        res.List.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    Log.Info(Optimizer.Common.Tools.LogModule.Registry, ex.Message);
                }
            }
            else
            {
                res.Response = EResponse.ErrorInvalidArgs;
                Log.Error(Optimizer.Common.Tools.LogModule.Registry, "GetValueList invalid args");
            }

            return res;
        }

        /// <summary>
        /// Pairs each name with its cached icon; names never seen by a running-process query get
        /// _defaultIcon.
        /// </summary>
        private List<RealTimeOptimizerSettingsListItem> GetRealTimeOptimizerSettingsListItems(List<string> processes)
        {
            var list = new List<RealTimeOptimizerSettingsListItem>();
            foreach (var proc in processes)
            {
                list.Add(new RealTimeOptimizerSettingsListItem(proc,
                    GetProcessIconFromCache(proc)));
            }

            return list;
        }

        public DefaultResponse ToggleRealTimeOptimizerOnOff(RealTimeOptimizerOnOffArgs args)
        {
            // Only one toggle may be in progress; the flag is cleared by the job's finally block.
            if (_toggleOnOffRunning)
            {
                return new DefaultResponse()
                {
                    Response = EResponse.ErrorCurrentlyBusy
                };
            }

            _toggleOnOffRunning = true;
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name,
                new Action(() =>
                {
                    try
                    {
                    // Writes HKLM\SOFTWARE\Dalrotia\Speedup\RTO\Enabled as DWORD 1 when turning on
                    // and 0 when turning off.
                    RegistryBackend.SetValue(Path.Combine(_rootKey, _rtoBaseKey), "Enabled",
                        args.ToggleOn ? 1 : 0, RegistryValueKind.DWord);
                    // The two start tasks are added only when turning on while SpotlightMode is
                    // set; turning off removes nothing here.
                    if (args.ToggleOn && GlobalDefinitions.SpotlightMode)
                    {
                        OptimizerHostTasks.AddRealTimeOptimizerStartTask();
                        OptimizerHostTasks.AddRealTimeOptimizerClientStartTask();
                    }

                    // The executable is expected in the same directory as this service's assembly;
                    // the argument is -client to turn on and -stop to turn off.
                    var toStart = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location),
                        "Dalrotia.SystemSpeedup.RealTimeOptimizer.exe");
                    var para = (args.ToggleOn) ? "-client" : "-stop";
                    Impersonate.StartInSession(toStart, para);
                    }
                    finally
                    {
                        // Clearing in finally keeps a failing registry write or launch from
                        // leaving every later toggle answered with ErrorCurrentlyBusy.
                        _toggleOnOffRunning = false;
                    }
                }), null);

            return new DefaultResponse()
            {
                Response = EResponse.Ok
            };
        }

        public DefaultResponse GetRealTimeOptimizerStatus()
        {
            return new DefaultResponse()
            {
                Response = _toggleOnOffRunning ? EResponse.Running : EResponse.Ready
            };
        }

        private byte[] GetProcessIcon(Process p)
        {
            // Access to p.Handle can throw for processes this service may not open; that is caught
            // and logged, and the empty name then falls back to _defaultIcon.
            string fileName = ""; 
            int doubleCharCapacity = 1024;
            try
            { 
                var sb = new StringBuilder(doubleCharCapacity);
                uint bufferSize = (uint)sb.Capacity + 1;
                QueryFullProcessImageName(p.Handle, 0, sb, ref bufferSize);
                fileName = sb.ToString();
            }
            catch (Exception ex)
            {
                Log.Warning(Optimizer.Common.Tools.LogModule.RealTimeOptimizerService, ex.Message + " - " + p.ProcessName);
            }

            if (!String.IsNullOrEmpty(fileName))
            {
                return ShellIcon.GetIconBitmapBits(fileName, 2);
            }

            return _defaultIcon;
        }

        private bool ProcessIsInRegistryList(string processName)
        {
            return GetRegistryListNameForProcess(processName) != null;
        }

        private string GetRegistryListNameForProcess(string processName)
        {
            // Returns the first list containing the name; List.Contains compares case-sensitively,
            // so "Chrome" and "chrome" count as different processes.
            foreach(var keyPairValue in _regListsDict)
            {
                if (keyPairValue.Value.Contains(processName))
                {
                    return keyPairValue.Key.ToString();
                }
            }

            return null;
        }

        public RealTimeOptimizerProcessListResponse GetRunningProcessList()
        {
            // While a query is running, List is null, so callers poll until the response is Ready.
            var res = new RealTimeOptimizerProcessListResponse()
            {
                Response = _processQueryRunning ? EResponse.Running : EResponse.Ready,
                List = null
            };

            if (res.Response != EResponse.Running)
            {
                res.List = GetRealTimeOptimizerSettingsListItems(_runningProcessList);
            }

            return res;
        }

        public DefaultResponse QueryRunningProcessList()
        {
            if (_processQueryRunning)
            {
                return new DefaultResponse()
                {
                    Response = EResponse.ErrorCurrentlyBusy
                };
            }

            _processQueryRunning = true;
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, new Action(() =>
            {
                // Clearing at the start of the job means a GetRunningProcessList call that slips
                // in before the flag is seen could return a partial list.
                _runningProcessList.Clear();

                try
                {
                    GetAndFilterRunningProcesses();
                }
                catch (Exception ex)
                {
                    Log.Info(Optimizer.Common.Tools.LogModule.RealTimeOptimizerService, ex.Message);
                }

                // Every Exception is caught above, so this line is reached and the flag cleared
                // even when enumeration fails.
                _processQueryRunning = false;
            }), null);

            return new DefaultResponse() { Response = EResponse.Ok };
        }

        private void GetAndFilterRunningProcesses()
        {
            // Filtering uses the in-memory lists, which reflect the registry only for lists
            // already loaded by GetProcessList or changed by the add or remove methods.
            foreach (var p in Process.GetProcesses().OrderBy(p => p.ProcessName))
            {
                try
                {
                    var processName = p.ProcessName;
                    if (!_processIconsCache.ContainsKey(processName))
                    {
                        // With several instances of one name, only the first instance seen ever
                        // supplies the icon.
                        _processIconsCache[processName] = GetProcessIcon(p);
                    }

                    if (!_runningProcessList.Contains(processName) && !ProcessIsInRegistryList(processName))
                    {
                        _runningProcessList.Add(processName);
                    }
                }
                catch (Exception)
                {
                    // Nothing here
                }
            }
        }

        public RealTimeOptimizerLiveDataResponse GetRealTimeOptimizerLiveData()
        {
            var rsp = new RealTimeOptimizerLiveDataResponse(){ Response = EResponse.ErrorInvalidArgs };
            // Waits at most 100 ms; on timeout the response stays ErrorInvalidArgs with no Data.
            if (!_mmfMutex.WaitOne(100))
            {
                return rsp;
            }

            rsp.Response = EResponse.Ok;
            rsp.Data = GetNewRealTimeOptimizerLiveDataFromSharedMemory();
            _mmfMutex.ReleaseMutex();

            return rsp;
        }

        private RealTimeOptimizerLiveData GetNewRealTimeOptimizerLiveDataFromSharedMemory()
        {
            var rtoLiveData = new RealTimeOptimizerLiveData();
            try
            {
                // Reads the 8-byte double at offset 0 of the shared block; a failure is logged and
                // BoostValue keeps its default.
                _accessor.Read(0, out double temp);
                rtoLiveData.BoostValue = temp;
                Log.Spam(Optimizer.Common.Tools.LogModule.RealTimeOptimizerService, "Read RealTimeOptimizer BoostValue from SharedMemory: " + temp);
            }
            catch (Exception ex)
            {
                Log.Warning(Optimizer.Common.Tools.LogModule.RealTimeOptimizerService, ex.Message);
            }

            return rtoLiveData;
        }

        public DefaultResponse AddProcessesToSpecialList(RealTimeOptimizerSettingsAddProcessesToListArgs args)
        {
            // For AlwaysBoostList this gives
            // HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Speedup\RTO\AlwaysBoostList, and each process
            // name becomes a value name there.
            var regPath = Path.Combine(_rootKey, _rtoBaseKey, args.ListName.ToString());
            foreach (var proc in args.Processes)
            {
                // Adding a name already present duplicates it in memory, while the registry value
                // is simply overwritten.
                _regListsDict[args.ListName].Add(proc);
                _runningProcessList.Remove(proc);
                // Stores the cached icon, or _defaultIcon if the name was never seen, as
                // REG_BINARY so the list can be shown later without the process running.
                RegistryBackend.SetValue(regPath, proc, GetProcessIconFromCache(proc), RegistryValueKind.Binary);
            }

            return new DefaultResponse()
            {
                Response = EResponse.Ok,
            };
        }

        private byte[] GetProcessIconFromCache(string proc)
        {
            if (_processIconsCache.ContainsKey(proc))
            {
                return _processIconsCache[proc];
            }

            return _defaultIcon;
        }

        public DefaultResponse RemoveProcessesFromSpecialList(RealTimeOptimizerSettingsRemoveProcessesFromListArgs args)
        {
            var regPath = Path.Combine(_rootKey, _rtoBaseKey, args.ListName.ToString());
            foreach (var proc in args.Processes)
            {
                // The name goes back into the running list with no presence check, so it reappears
                // as unassigned whether or not that process is still running.
                _runningProcessList.Add(proc);
                _regListsDict[args.ListName].Remove(proc);
                RegistryBackend.DeleteValue(regPath, proc);
            }

            return new DefaultResponse()
            {
                Response = EResponse.Ok,
            };
        }

        public DefaultResponse AddProcessesToSpecialListWithIcons(
            RealTimeOptimizerSettingsAddProcessesToListWithIconsArgs args)
        {
            var regPath = Path.Combine(_rootKey, _rtoBaseKey, args.ListName.ToString());
            foreach (var proc in args.Processes)
            {
                // Only the registry is written; the in-memory lists and running list change on the
                // next GetProcessList or QueryRunningProcessList.
                RegistryBackend.SetValue(regPath, proc.Name, proc.Icon, RegistryValueKind.Binary);
            }

            return new DefaultResponse()
            {
                Response = EResponse.Ok,
            };
        }

        #endregion
    }
}
