/*
 * Holds what the optimizer knows about processes. A live map by pid tracks running processes, and
 * a map by process name holds knowledge that is saved as JSON and reloaded at start, with a backup
 * file as fallback. AddProcInfo records a process and links it to its parent. It then attaches to
 * the native process, merges saved data and registry flags, and records the first-seen priorities
 * for crash restore. Failures either exclude the process or are logged. The dictionaries double as
 * their own lock objects. SaveDBToFile writes the name map back and rotates the previous valid
 * file into the backup.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Utilities;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker
{
    public class KnowledgeBase : IKnowledgeBase
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public SharedMemory SharedMemory { get; set; }

        public string CrashRestoreKnowledgeBasePath { get; private set; } = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\temp_rto2.dat";
        private readonly PerformanceLog _procLog = new PerformanceLog("AddProcInfo");
        /// <summary>
        /// Running processes by pid. Every access in this class locks on this dictionary.
        /// </summary>
        private Dictionary<int, ProcInfo> _processKnowledge = new Dictionary<int, ProcInfo>();
        /// <summary>
        /// Per-name knowledge that outlives a process and is persisted by SaveDBToFile. It is
        /// replaced only by LoadDBFromFile, which the constructor calls.
        /// </summary>
        private Dictionary<string, ProcInfo> _savedProcessKnowledge = new Dictionary<string, ProcInfo>();
        /// <summary>
        /// The priority, I/O priority and affinity recorded the first time each pid is initialised.
        /// </summary>
        private Dictionary<int, ProcInfo> _crashRestoreKnowledge = new Dictionary<int, ProcInfo>();
        private SysInfo _systemKnowledge = new SysInfo();
        private OptInfo _optimizationKnowledge = new OptInfo();
        private int _saveCounter = 1;
        private List<string> _boostValueHistory = new List<string>();
        private string _boostValueHistoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\RTO_{0}.log";
        /// <summary>
        /// {0} is filled with "" for the main file and "_Backup" for the backup, giving
        /// RealTimeOptimizerDB2.dat and RealTimeOptimizerDB2_Backup.dat.
        /// </summary>
        private string _knowledgeBasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\RealTimeOptimizerDB2{0}.dat";

        /// <summary>
        /// One name list per registry flag, all empty at first. Callers fill them through
        /// GetRegistryFlagsLists, and AddFlagsFromRegistryToProcess reads them.
        /// </summary>
        private readonly Dictionary<Flags, List<string>> _registryFlagsLists = new Dictionary<Flags, List<string>> { { Flags.Exclude, new List<string>() }, { Flags.AlwaysBoost, new List<string>() }, { Flags.AlwaysThrottle, new List<string>() }, { Flags.BoostNoThrottle, new List<string>() } };

        /// <summary>
        /// Process name, then a sequence index starting at 0, then a (timestamp, message) pair.
        /// </summary>
        private Dictionary<string, Dictionary<int, Tuple<string, string>>> _procExceptionKnowledge = new Dictionary<string, Dictionary<int, Tuple<string, string>>>();
        private string _exceptionPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\RealTimeOptimizerExceptions2.dat";
        /// <summary>
        /// The JSON stores no .NET type names, so data loads only into the declared dictionary
        /// types.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None };
        private string _procTreePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\RealTimeOptimizerProcessTree.log";

        public KnowledgeBase()
        {
            // Runs during construction, before Unity sets the [Dependency] properties, so loading
            // cannot use Container.
            LoadDBFromFile(_knowledgeBasePath);

            // load last process-exceptions at start-up
            if (Constants.LogProcessExceptions)
            {
                LoadProcessExceptionKnowledge();
            }
        }

        /// <summary>
        /// Returns null when the pid is not known.
        /// </summary>
        public ProcInfo GetProcInfo(int pid)
        {
            lock (_processKnowledge)
            {
                _processKnowledge.TryGetValue(pid, out ProcInfo pInfo);
                return pInfo;
            }
        }

        public void AddProcInfo(ProcInfo procInfo)
        {
            _procLog.LogEvent();
            _procLog.StartLogTimer();

            Log.Spam(LogModule.ModuleId, "AddProcInfo adding new process: " + procInfo.ProcessName + " (" + procInfo.ProcessId + ")");

            lock (_processKnowledge)
            {
                // The indexer overwrites any entry already stored under this pid.
                _processKnowledge[procInfo.ProcessId] = procInfo;
            }

            // A negative pid is excluded, and all of its flags are copied onto the saved entry for
            // its name.
            if (procInfo.ProcessId < 0)
            {
                procInfo.AddFlag(Flags.Exclude);
                GetSavedProcInfo(procInfo.ProcessName).AddFlag(procInfo.Flags);
                Log.Spam(LogModule.ModuleId, "Added flag Exclude to " + procInfo.ProcessName + " (" + procInfo.ProcessId + ") - (pid < 0)");
            }

            if (procInfo.ParentProcessId != null)
            {
                var parent = GetProcInfo(procInfo.ParentProcessId.Value);
                // A parent is linked only when it is known and is not the process itself.
                // Otherwise ParentProcessId is cleared, so tree walks treat the process as a root;
                // for example, pid 0 reporting parent 0 becomes a root.
                if (parent != null && procInfo.ProcessId != parent.ProcessId)
                {
                    parent.AddChildPid(procInfo.ProcessId);
                }
                else
                {
                    procInfo.ParentProcessId = null;
                }
            }

            try
            {
                // The process stays in the live map even if initialisation throws below.
                InitProcess(procInfo);

                // Memory information is loaded here only when not running on Windows 10.
                if (!Constants.IsWin10)
                    procInfo.UpdateProcessMemoryInformation();
            }
            catch (Win32Exception)
            {
                // An access failure excludes the process both now and in its saved entry, except
                // for svchost, which is left unflagged.
                if (procInfo.ProcessName != "svchost")
                {
                    procInfo.AddFlag(Flags.Exclude);
                    GetSavedProcInfo(procInfo.ProcessName).AddFlag(Flags.Exclude);
                    Log.Spam(LogModule.ModuleId, "Added flag Exclude to " + procInfo.ProcessName + " (" + procInfo.ProcessId + ") - (Win32Exception)");

                    Log.Warning(LogModule.ModuleId, "AddProcInfo Win32Exception: Added pid: " + procInfo.ProcessId + " to exclude");
                }
            }
            catch (Exception ex1)
            {
                Log.Warning(LogModule.ModuleId, "AddProcInfo exception: " + ex1.Message + " | pid: " + procInfo.ProcessId);

                if (Constants.LogProcessExceptions)
                {
                    // Each recorded exception rewrites the whole exception file.
                    AddProcessExceptionKnowledge(procInfo.ProcessName, ex1.Message);
                }
            }

            Log.Spam(LogModule.ModuleId, "AddProcInfo added process: " + procInfo.ProcessName + " (" + procInfo.ProcessId + ")");
        }

        private void RestoreProcessAfterUnexpectedTermination(ProcInfo procInfo)
        {
            var pid = procInfo.ProcessId;
            // Restores only when both pid and name match, so a pid now used by a different program
            // is not given another program's settings.
            if (_crashRestoreKnowledge.ContainsKey(pid) && procInfo.ProcessName == _crashRestoreKnowledge[pid].ProcessName)
            {
                Container.Resolve<ProcessPriorityOptimization>().Execute(procInfo, _crashRestoreKnowledge[pid].ProcessPriorityDefault);
                Container.Resolve<IoPriorityOptimization>().Execute(procInfo, _crashRestoreKnowledge[pid].ProcessIoPriorityDefault);
                Container.Resolve<ProcessorAffinityOptimization>().Execute(procInfo, _crashRestoreKnowledge[pid].ProcessorAffinityDefault);

                Log.Spam(LogModule.ModuleId, $"Restored {procInfo.ProcessName} ({pid}) after unexpected rto termination");
            }
        }

        private void AddFlagsFromRegistryToProcess(ProcInfo procInfo)
        {
            foreach (var flag in _registryFlagsLists)
            {
                // List.Contains compares names exactly and case-sensitively.
                if (flag.Value.Contains(procInfo.ProcessName))
                {
                    procInfo.AddFlag(flag.Key);
                    GetSavedProcInfo(procInfo.ProcessName).AddFlag(flag.Key);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, so changes to its lists affect every later AddProcInfo.
        /// </summary>
        public Dictionary<Flags, List<string>> GetRegistryFlagsLists()
        {
            return _registryFlagsLists;
        }

        public int CurrentForegroundPid { get; set; }

        /// <summary>
        /// Returns the pid plus its descendants, expanded recursively, but only through processes
        /// whose names are on the multi-process whitelist. For example, if whitelisted pid 100 has
        /// children 101 and 102, the result is [100, 101, 102] plus any children of whitelisted
        /// children. An unknown pid gives just [fgPid].
        /// </summary>
        public List<int> GetPidAndChildren(int fgPid)
        {
            var ret = new List<int> { fgPid };
            var pi = GetProcInfo(fgPid);
            if (pi != null && Constants.MultiProcessApplicationWhitelist.Contains(pi.ProcessName))
            {
                foreach (var child in pi.ChildPids)
                {
                    ret.AddRange(GetPidAndChildren(child));
                }
            }
            return ret;
        }

        public List<KeyValuePair<int, ProcInfo>> GetRunningPidsSortedByPrivateRam()
        {
            lock (_processKnowledge)
            {
                // The sorted list is built under the lock, but it holds the same ProcInfo objects
                // as the map.
                return _processKnowledge.OrderByDescending(x => x.Value.RamPrivateWorkingSetMB).ToList();
            }
        }

        private void AddProcessExceptionKnowledge(string name, string exception)
        {
            if (!_procExceptionKnowledge.ContainsKey(name))
            {
                _procExceptionKnowledge[name] = new Dictionary<int, Tuple<string, string>>();
            }


            // The key is the current count, so entries are numbered 0, 1, 2 in the order they were
            // added.
            _procExceptionKnowledge[name].Add(_procExceptionKnowledge[name].Count, new Tuple<string, string>(DateTime.Now.ToString(), "  -  " + exception));
            SaveProcessExceptionKnowledge();
        }

        /// <summary>
        /// Copies only the start working set and the StartBoost flag. A name with no saved entry
        /// leaves pInfo unchanged.
        /// </summary>
        private void LoadSavedProcInfo(ProcInfo pInfo)
        {
            try
            {
                if (_savedProcessKnowledge.ContainsKey(pInfo.ProcessName))
                {
                    pInfo.RamWorkingSetStartMB = _savedProcessKnowledge[pInfo.ProcessName].RamWorkingSetStartMB;

                    if (_savedProcessKnowledge[pInfo.ProcessName].HasFlag(Flags.StartBoost))
                    {
                        pInfo.AddFlag(Flags.StartBoost);
                    }

                    Log.Spam(LogModule.ModuleId, "LoadSavedProcInfo: saved procInfo for " + pInfo.ProcessName + " (" + pInfo.ProcessId + ") loaded");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.ModuleId, "LoadSavedProcInfo exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Disposes the removed entry, then detaches the pid from its parent's child list. The
        /// detach is attempted even when the pid was unknown.
        /// </summary>
        public void RemoveProcInfo(int pid, int pPid)
        {
            lock (_processKnowledge)
            {
                if (_processKnowledge.TryGetValue(pid, out ProcInfo procInfo))
                {
                    _processKnowledge.Remove(pid);
                    procInfo.Dispose();
                }
                else
                {
                    Log.Info(LogModule.ModuleId, "RemoveProcInfo: pid is not in db: " + pid, false);
                }
            }

            // Runs outside the lock; GetProcInfo takes the lock itself.
            GetProcInfo(pPid)?.RemoveChildPid(pid);
        }

        public void RemoveCrashRestoreInfo(int pid)
        {
            lock (_crashRestoreKnowledge)
            {
                if (_crashRestoreKnowledge.ContainsKey(pid))
                {
                    _crashRestoreKnowledge.Remove(pid);
                }
            }
        }

        /// <summary>
        /// Get-or-create, so it never returns null. Entries created here are written out by the
        /// next SaveDBToFile.
        /// </summary>
        public ProcInfo GetSavedProcInfo(string procName)
        {
            lock (_savedProcessKnowledge)
            {
                if (!_savedProcessKnowledge.ContainsKey(procName))
                {
                    _savedProcessKnowledge[procName] = new ProcInfo { ProcessName = procName };
                }

                return _savedProcessKnowledge[procName];
            }
        }

        /// <summary>
        /// Loads the name map from the main file. If that file is missing, empty or unreadable, it
        /// retries with the "_Backup{0}" pattern. If both fail, the empty dictionary from the field
        /// initialiser stays in place.
        /// </summary>
        private void LoadDBFromFile(string placeholderPath)
        {
            var path = string.Format(placeholderPath, "");

            Log.Spam(LogModule.ModuleId, "Loading DB from path: " + path);

            if (File.Exists(path))
            {
                try
                {
                    var data = File.ReadAllText(path);
                    if (!string.IsNullOrEmpty(data))
                    {
                        _savedProcessKnowledge = JsonConvert.DeserializeObject<Dictionary<string, ProcInfo>>(data, _serializerSettings);
                    }
                    else
                    {
                        LoadDBFromFile(string.Format(placeholderPath, "_Backup{0}"));
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.ModuleId, ex.Message);
                    // This check limits the missing-file and error fallbacks to one retry.
                    if (placeholderPath == _knowledgeBasePath)
                    {
                        LoadDBFromFile(string.Format(placeholderPath, "_Backup{0}"));
                    }
                }
            }
            else
            {
                Log.Spam(LogModule.ModuleId, "Error loading DB: " + path + " does not exist.");
                if (placeholderPath == _knowledgeBasePath)
                {
                    LoadDBFromFile(string.Format(placeholderPath, "_Backup{0}"));
                }
            }
        }

        /// <summary>
        /// Errors are logged and never thrown, and "Database saved" is logged even after a failure.
        /// </summary>
        public void SaveDBToFile()
        {
            Log.Spam(LogModule.ModuleId, "Saving database");

            var path = string.Format(_knowledgeBasePath, "");

            try
            {
                if (File.Exists(path))
                {
                    // The current file becomes the backup only if it parses. A corrupt main file
                    // is simply overwritten, and the existing backup is kept.
                    if (CheckDBFileIntegrity(path))
                    {
                        try
                        {
                            var pathBackup = string.Format(_knowledgeBasePath, "_Backup");
                            if (File.Exists(pathBackup))
                            {
                                File.Delete(pathBackup);
                            }
                            // After the move the main file is gone until the write below; a failed
                            // write leaves only the backup, which LoadDBFromFile reads when
                            // the main file is missing, empty or unreadable.
                            File.Move(path, pathBackup);

                            Log.Spam(LogModule.ModuleId, "Database backup created");
                        }
                        catch (Exception e)
                        {
                            Log.Spam(LogModule.ModuleId, e.Message);
                        }
                    }
                }
                string data;
                // Serialising under the lock stops GetSavedProcInfo from inserting while the
                // dictionary is enumerated. The file is written after the lock is released.
                lock (_savedProcessKnowledge)
                {
                    data = JsonConvert.SerializeObject(_savedProcessKnowledge);
                }
                File.WriteAllText(path, data);
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.ModuleId, "SaveDBToFile exception: " + e.Message);
            }

            Log.Spam(LogModule.ModuleId, "Database saved");
        }

        /// <summary>
        /// Returns true only when the file exists, is non-empty and deserialises as the name map.
        /// An empty file counts as invalid.
        /// </summary>
        private bool CheckDBFileIntegrity(string path)
        {
            var retVal = false;

            if (File.Exists(path))
            {
                try
                {
                    var data = File.ReadAllText(path);
                    if (!string.IsNullOrEmpty(data))
                    {
                        JsonConvert.DeserializeObject<Dictionary<string, ProcInfo>>(data, _serializerSettings);
                        retVal = true;
                    }
                }
                catch
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        private void LoadProcessExceptionKnowledge()
        {
            if (File.Exists(_exceptionPath))
            {
                try
                {
                    var data = File.ReadAllText(_exceptionPath);

                    // If reading fails, the empty dictionary from the field initialiser remains.
                    _procExceptionKnowledge = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<int, Tuple<string, string>>>>(data, _serializerSettings);
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.ModuleId, "LoadProcessExceptionKnowledge exception: " + ex.Message);
                }
            }
        }

        private void SaveProcessExceptionKnowledge()
        {
            try
            {
                var data = JsonConvert.SerializeObject(_procExceptionKnowledge);
                File.WriteAllText(_exceptionPath, data);
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.ModuleId, "SaveProcessExceptionKnowledge exception: " + e.Message);
            }
        }

        public SysInfo GetSysInfo()
        {
            // Returns the shared instance, not a copy.
            return _systemKnowledge;
        }

        public int[] GetRunningPids()
        {
            lock (_processKnowledge)
            {
                // A snapshot of the keys, taken under the lock.
                return _processKnowledge.Keys.ToArray();
            }
        }

        public IEnumerable<ProcInfo> EnumProcInfos()
        {
            lock (_processKnowledge)
            {
                // The array is a snapshot, but the ProcInfo objects in it are shared with the map.
                return _processKnowledge.Values.ToArray();
            }
        }

        public OptInfo GetOptInfo()
        {
            return _optimizationKnowledge;
        }

        /// <summary>
        /// Appends one block per call: a separator, a timestamp, then the process forest. For each
        /// process not yet printed, it climbs to the topmost known ancestor and prints that
        /// subtree. FileMode.Append creates the file if it is missing.
        /// </summary>
        public void LogProcessTree()
        {
            try
            {
                var fs = new FileStream(_procTreePath, FileMode.Append);
                var sw = new StreamWriter(fs);
                sw.WriteLine("-------------------------------");
                sw.WriteLine(DateTime.Now.ToString());
                var procIdList = GetRunningPids().ToList();

                foreach (var procInfo in EnumProcInfos())
                {
                    var tmpInfo = procInfo;
                    // LogProcess removes each pid it prints from procIdList, so processes already
                    // shown under an ancestor are skipped here.
                    if (!procIdList.Contains(tmpInfo.ProcessId)) continue;
                    // The climb stops at a root, or at a process that lists itself as its own
                    // parent.
                    while (tmpInfo.ParentProcessId != null && tmpInfo.ProcessId != tmpInfo.ParentProcessId.Value)
                    {
                        // A parent pid missing from the map ends the climb at the current process.
                        var parentInfo = GetProcInfo(tmpInfo.ParentProcessId.Value);
                        if (parentInfo == null) break;
                        tmpInfo = parentInfo;
                    }
                    LogProcess(tmpInfo, procIdList, sw, "");
                }

                sw.WriteLine("");
                sw.Flush();
                fs.Flush();
                sw.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                Log.Info(LogModule.ModuleId, "Error logging process tree: " + ex.Message, false);
            }
        }

        private void InitProcess(ProcInfo procInfo)
        {
            // A process that is no longer running gets no saved data, no registry flags and no
            // crash-restore record.
            procInfo.AttachToNativeProcess();
            if (!procInfo.IsRunning)
            {
                return;
            }

            LoadSavedProcInfo(procInfo);
            AddFlagsFromRegistryToProcess(procInfo);
            
            procInfo.LoadNativeProcessInfo();

            //Restore previous procs info
            if (Program.RestoreAfterUnexpectedTermination)
            {
                // Runs before LoadNativeProcessPriorities.
                RestoreProcessAfterUnexpectedTermination(procInfo);
            }

            procInfo.LoadNativeProcessPriorities();

            //for crash restore
            if (!_crashRestoreKnowledge.ContainsKey(procInfo.ProcessId))
            {
                lock (_crashRestoreKnowledge)
                {
                    _crashRestoreKnowledge[procInfo.ProcessId] = new ProcInfo
                    {
                        ProcessId = procInfo.ProcessId,
                        ProcessName = procInfo.ProcessName,
                        ProcessPriorityDefault = procInfo.ProcessPriorityDefault,
                        ProcessorAffinityDefault = procInfo.ProcessorAffinityDefault,
                        ProcessIoPriorityDefault = procInfo.ProcessIoPriorityDefault
                    };
                }
            }
        }

        /// <summary>
        /// Each level adds "│ " to the prefix. A root prints as "├─name (pid)", and its child as "│
        /// ├─name (pid)".
        /// </summary>
        private void LogProcess(ProcInfo tmpInfo, List<int> procIdList, StreamWriter sw, string depth)
        {
            sw.WriteLine(depth + "├─" + tmpInfo.ProcessName + " (" + tmpInfo.ProcessId + ")");
            procIdList.Remove(tmpInfo.ProcessId);
            foreach (var procId in tmpInfo.ChildPids)
            {
                LogProcess(GetProcInfo(procId), procIdList, sw, depth + "│ ");
            }
        }
    }
}
