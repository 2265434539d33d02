/*
 * Keeps per-flag process-name lists in the knowledge base in line with the registry and pushes
 * list changes onto running processes. A registry watcher created in the constructor, the injected
 * RegistryBackend setter and the knowledge-base update hook all lead into
 * LoadProcessListsFromRegistry. That method does nothing until both the backend and the knowledge
 * base are present. It diffs each freshly read list against the stored one and collects per-name
 * flags to add and to remove. It then rewrites the stored list, applies the collected changes to
 * each running process whose name matches, and raises a trigger for each process whose flags
 * changed.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Sensors;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Sensors
{
    public class UserInputSensor : SensorBase, IDisposable
    {
        private IRegistryBackend _registryBackend;
        private RegistryKeyWatcher _regKeyWatcher;

        [Dependency]
        public IRegistryBackend RegistryBackend
        {
            get
            {
                return _registryBackend;
            }
            set
            {
                _registryBackend = value;
                // Setting the backend reloads at once, so the lists are filled as soon as
                // injection supplies it, provided the knowledge base is already set.
                LoadProcessListsFromRegistry();
            }
        }

        protected override void OnKnowledgeBaseUpdated()
        {
            LoadProcessListsFromRegistry();
        }

        /// <summary>
        /// Both timer intervals return -1 and TimerElapsed has no work; list updates come from the
        /// setter, the knowledge-base hook and registry change events.
        /// </summary>
        protected override int UpdateTimerInterval { get { return -1; } }
        protected override int UpdateTimerStartInterval { get { return -1; } }

        public UserInputSensor()
        {
            // The watcher starts here, before RegistryBackend is injected; a change event that
            // arrives earlier hits the null guard in LoadProcessListsFromRegistry and is dropped.
            InitRegKeyWatcher();
        }

        private void InitRegKeyWatcher()
        {
            _regKeyWatcher = new RegistryKeyWatcher(Constants.RegistryBasePath, RegChangeNotifyFilter.Value);
            _regKeyWatcher.RegChanged += Watcher_RegChanged;
            _regKeyWatcher.Start();
        }

        private void Watcher_RegChanged(object sender, EventArgs e)
        {
            _log.LogEvent();
            _log.StartLogTimer();
            // Each change event reloads every flag list, not only the one whose key changed.
            LoadProcessListsFromRegistry();
            _log.StopLogTimer();
        }

        /// <summary>
        /// Rebuilds every flag list from the registry and records the difference per process name.
        /// Example: a stored list [a, b] for flag F and a registry read of [b, c] give a remove of
        /// F for a and an add of F for c, while b is left alone.
        /// </summary>
        private void LoadProcessListsFromRegistry()
        {
            if (RegistryBackend == null || KnowledgeBase == null)
            {
                return;
            }

            Dictionary<string, Tuple<Flags, Flags>> changesToProcesses = new Dictionary<string, Tuple<Flags, Flags>>();

            foreach (KeyValuePair<Flags, List<string>> flagEntry in KnowledgeBase.GetRegistryFlagsLists())
            {
                // Each list is read from a subkey named after the flag plus "List", except
                // Exclude, which reads "UserExcludeList"; only the value names are used, not their
                // data.
                List<string> updatedProcessList = RegistryBackend.GetValueNames("", Constants.RegistryBasePath + (flagEntry.Key == Flags.Exclude ? "UserExclude" : flagEntry.Key.ToString()) + "List", false);
                if (flagEntry.Key == Flags.Exclude)
                {
                    // The built-in exclusions are appended after each read, so they stay in the
                    // stored Exclude list after every reload even when the registry lacks them.
                    updatedProcessList.AddRange(Constants.HardcodedExclusions);
                }

                // Remove is old minus new and add is new minus old, so for any one flag a name
                // lands in one slot at most; both diffs must run before the list is overwritten
                // below.
                RemoveFlagFromProcesses(flagEntry.Key, flagEntry.Value.Except(updatedProcessList), ref changesToProcesses);
                AddFlagToProcesses(flagEntry.Key, updatedProcessList.Except(flagEntry.Value), ref changesToProcesses);

                // The list object is cleared and refilled in place, so the next reload diffs
                // against this read.
                flagEntry.Value.Clear();
                flagEntry.Value.AddRange(updatedProcessList);
            }

            ApplyFlagChangesToProcesses(changesToProcesses);
        }

        /// <summary>
        /// Only processes whose name is in the change map are touched; several running processes
        /// with the same name each get the change and each may raise its own trigger.
        /// </summary>
        private void ApplyFlagChangesToProcesses(Dictionary<string, Tuple<Flags, Flags>> changesToProcesses)
        {
            foreach (int pid in KnowledgeBase.GetRunningPids())
            {
                ProcInfo proc = KnowledgeBase.GetProcInfo(pid);

                // A pid with no ProcInfo is skipped.
                if (proc == null || !changesToProcesses.ContainsKey(proc.ProcessName))
                {
                    continue;
                }

                bool changedAnyFlag = false;

                Flags flag = changesToProcesses[proc.ProcessName].Item1;
                if (flag != Flags.None)
                {
                    // The add and the remove below both run; a change by either one counts.
                    changedAnyFlag |= proc.AddFlag(flag);
                }

                Flags except = changesToProcesses[proc.ProcessName].Item2;
                if (except != Flags.None)
                {
                    // RemoveFlag runs even when the add above already changed a flag.
                    changedAnyFlag |= proc.RemoveFlag(except);
                }

                if (changedAnyFlag)
                {
                    TriggerSensor<ProcessRegistryFlagsChangeTrigger>(new ProcessRegistryFlagsChangeTrigger { ProcInfo = proc });
                }
            }
        }

        /// <summary>
        /// ORs the flag into the add slot of each name and keeps whatever remove slot an earlier
        /// list recorded, because one map is shared by all flag lists of a reload.
        /// </summary>
        private void AddFlagToProcesses(Flags flag, IEnumerable<string> processes, 
            ref Dictionary<string, Tuple<Flags, Flags>> changesToProcesses)
        {
            foreach (string name in processes)
            {
                if(!changesToProcesses.TryGetValue(name, out Tuple<Flags, Flags> changes))
                {
                    // A name seen for the first time starts from None in both slots; the None
                    // checks in ApplyFlagChangesToProcesses skip a slot that no list changed.
                    changes = new Tuple<Flags, Flags>(Flags.None, Flags.None);
                }

                changesToProcesses[name] = new Tuple<Flags, Flags>(changes.Item1 | flag, changes.Item2);
            }
        }

        /// <summary>
        /// Works like AddFlagToProcesses, but for the remove slot (Item2).
        /// </summary>
        private void RemoveFlagFromProcesses(Flags flag, IEnumerable<string> processes,
            ref Dictionary<string, Tuple<Flags, Flags>> changesToProcesses)
        {
            foreach (string name in processes)
            {
                if (!changesToProcesses.TryGetValue(name, out Tuple<Flags, Flags> changes))
                {
                    changes = new Tuple<Flags, Flags>(Flags.None, Flags.None);
                }

                changesToProcesses[name] = new Tuple<Flags, Flags>(changes.Item1, changes.Item2 | flag);
            }
        }
        /// <summary>
        /// Stops and releases the registry watcher before the base class cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            _regKeyWatcher.Stop();
            _regKeyWatcher.Dispose();

            base.Dispose();
        }
        protected override void InitKernelSessionEvents()
        {
            // the subsystem is not subscribed to any kernel events
        }

        protected override void InitUserSessionEvents()
        {
            // the subsystem is not subscribed to any user events
        }

        protected override void TimerElapsed()
        {
            return;
        }
    }
}
