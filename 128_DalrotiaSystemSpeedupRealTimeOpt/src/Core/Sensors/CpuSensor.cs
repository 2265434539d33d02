/*
 * Turns kernel context-switch events into CPU usage figures per core, per process and in total,
 * then hands the total to the priority and affinity triggers. Kernel_CSwitch appends each event to
 * its processor's list in whichever of two list sets is being filled. TimerElapsed swaps the sets
 * so the filled one can be read while new events go into the other. It then reduces the lists to
 * per-process time fractions, turns those into percentages, writes them to the knowledge base and
 * raises the triggers, in that order. _lastEvents carries each core's final event into the next
 * tick, so consecutive intervals join without a gap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using System.Runtime.CompilerServices;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Sensors
{
    public class CpuSensor : SensorBase, IDisposable
    {
        /// <summary>
        /// Counts the processor power RecordedUtility events; it is created in
        /// InitUserSessionEvents, so RecordedUtility relies on that having run first.
        /// </summary>
        private PerformanceLog _sl_ru;
        private struct ContextSwitchEvent
        {
            /// <summary>
            /// Pid of the process switched out at this event; the time slice ending at TimeStamp is
            /// charged to it.
            /// </summary>
            public int OPid;
            public DateTime TimeStamp;
        }

        /// <summary>
        /// One entry per core holding the last event of the previous tick; its timestamp opens the
        /// next tick's first slice.
        /// </summary>
        private ContextSwitchEvent[] _lastEvents;
        /// <summary>
        /// Points at either _CSwitchEventsA or _CSwitchEventsB; new events go into this set while
        /// the other one is processed.
        /// </summary>
        private List<ContextSwitchEvent>[] _CSwitchEventsToFill;
        private List<ContextSwitchEvent>[] _CSwitchEventsA;
        private List<ContextSwitchEvent>[] _CSwitchEventsB;
        /// <summary>
        /// Per core, the fraction of the tick's interval charged to each pid, rebuilt on every
        /// tick.
        /// </summary>
        private Dictionary<int, float>[] _cpuUsageByCoreAndProcess;

        // Current CPU Usage info
        private float _currentCpuUsageTotal;
        private float[] _currentCpuUsagePerCore;
        /// <summary>
        /// For each pid, its fractions summed over all cores, each multiplied by
        /// Constants.CpuCorePercent.
        /// </summary>
        private Dictionary<int, float> _currentCpuUsagePerProcess;

        protected override void InitKernelSessionEvents()
        {
            // Kernel_CSwitch receives every thread context switch that the kernel session reports.
            ETWProvider.RegisterSensorToKernelEvent("ThreadCSwitch", Kernel_CSwitch);
        }

        protected override void InitUserSessionEvents()
        {
            _sl_ru = new PerformanceLog("RecordedUtility");
            ETWProvider.RegisterSensorToUserEvent("Microsoft-Windows-Kernel-Processor-Power", "RecordedUtility", RecordedUtility);
        }

        public CpuSensor()
        {
            _CSwitchEventsA = new List<ContextSwitchEvent>[Constants.CpuCoreCount];
            _CSwitchEventsB = new List<ContextSwitchEvent>[Constants.CpuCoreCount];

            _CSwitchEventsToFill = _CSwitchEventsA;

            _lastEvents = new ContextSwitchEvent[Constants.CpuCoreCount];

            _cpuUsageByCoreAndProcess = new Dictionary<int, float>[Constants.CpuCoreCount];

            _currentCpuUsagePerCore = new float[Constants.CpuCoreCount];
            _currentCpuUsagePerProcess = new Dictionary<int, float>();

            // CSwitch lists
            for (var i = 0; i < Constants.CpuCoreCount; i++)
            {
                // Capacity 100000 is reserved up front, and Clear keeps it, so appends do not
                // reallocate until a core exceeds that many events in one tick.
                _CSwitchEventsA[i] = new List<ContextSwitchEvent>(100000);
                _CSwitchEventsB[i] = new List<ContextSwitchEvent>(100000);

                _cpuUsageByCoreAndProcess[i] = new Dictionary<int, float>();
                // Seeds each core with pid 0, so the first tick's first slice runs from
                // construction to the first event and counts as idle.
                _lastEvents[i] = new ContextSwitchEvent { OPid = 0, TimeStamp = DateTime.Now };
            }
        }

        protected override void TimerElapsed()
        {
            // Alternate lists to ensure we process context switches in a consistent timeframe across cores.
            List<ContextSwitchEvent>[] filledLists = Interlocked.Exchange(ref _CSwitchEventsToFill, _CSwitchEventsToFill == _CSwitchEventsA ? _CSwitchEventsB : _CSwitchEventsA);

            // Must run before CalculateCurrentCpuUsage, which reads the per-core fractions this
            // fills.
            CalculatePerCoreCpuUsage(filledLists);

            CalculateCurrentCpuUsage();
            UpdateKnowledge();

            // Transition overutilized and underutilized
            TriggerSensor(new ProcessPriorityChangeTrigger { CurrentCpuUsageTotal = _currentCpuUsageTotal });
            TriggerSensor(new ProcessorAffinityChangeTrigger { CurrentCpuUsageTotal = _currentCpuUsageTotal });
        }
        
        /// <summary>
        /// Each event closes a slice that began at the previous event, and the slice's share of the
        /// interval is added to that event's OPid. For example, with a carried event at tick 0 and
        /// events at tick 2 (OPid 5) and tick 10 (OPid 0), the total is 10, pid 5 gets 0.2 and pid
        /// 0 gets 0.8. An empty list leaves that core's dictionary empty and its _lastEvents entry
        /// unchanged.
        /// </summary>
        private void CalculatePerCoreCpuUsage(List<ContextSwitchEvent>[] filledCores)
        {
            for (var i = 0; i < filledCores.Length; i++)
            {
                var cpuUsage = _cpuUsageByCoreAndProcess[i];
                cpuUsage.Clear();

                var events = filledCores[i];

                var firstIdx = 0;
                var lastIdx = events.Count - 1;

                if (lastIdx >= 0)
                {
                    // The interval is measured from the carried-over previous event to the last
                    // event, matching the slices below, so fractions add up to 1.
                    var totalTime = events[lastIdx].TimeStamp - _lastEvents[i].TimeStamp;
                    var lastEvent = _lastEvents[i];

                    for (var k = firstIdx; k <= lastIdx; k++)
                    {
                        var evt = events[k];

                        if (cpuUsage.ContainsKey(evt.OPid))
                        {
                            cpuUsage[evt.OPid] += (float)(evt.TimeStamp.Ticks - lastEvent.TimeStamp.Ticks) / (float)totalTime.Ticks;
                        }
                        else
                        {
                            cpuUsage[evt.OPid] = (float)(evt.TimeStamp.Ticks - lastEvent.TimeStamp.Ticks) / (float)totalTime.Ticks;
                        }

                        lastEvent = evt;
                    }

                    // Keeps the last event for the next tick, then empties the list so the set can
                    // be refilled after the next swap.
                    _lastEvents[i] = events.Last();
                    events.Clear();
                }
            }
        }

        /// <summary>
        /// Processes with no entry for this tick get 0, so usage from earlier ticks does not
        /// linger.
        /// </summary>
        private void UpdateKnowledge()
        {
            // Update the knowledge base
            var sysInfo = KnowledgeBase.GetSysInfo();
            sysInfo.CpuUsageCurrentTotal = _currentCpuUsageTotal;
            sysInfo.CpuUsageCurrentCores = _currentCpuUsagePerCore;

            foreach (var procInfo in KnowledgeBase.EnumProcInfos())
            {
                if (_currentCpuUsagePerProcess.ContainsKey(procInfo.ProcessId))
                {
                    var newUsage = _currentCpuUsagePerProcess[procInfo.ProcessId];
                    procInfo.CpuUsageCurrent = newUsage;
                }
                else
                    procInfo.CpuUsageCurrent = 0;
            }
        }

        private void CalculateCurrentCpuUsage()
        {
            // Cleared first because CalculateCurrentCpuUsageForCore only adds to these totals.
            _currentCpuUsagePerProcess.Clear();

            // Every core is folded in before the total is taken; for example, four cores at 20,
            // 100, 0 and 40 average to 40.
            for (var i = 0; i < Constants.CpuCoreCount; i++)
                CalculateCurrentCpuUsageForCore(i);

            _currentCpuUsageTotal = 0f;

            // The average over cores is capped at 100.
            _currentCpuUsageTotal = Math.Min(100f, _currentCpuUsagePerCore.Sum() / Constants.CpuCoreCount);
        }

        /// <summary>
        /// Adds this core's fractions to the per-process totals and sets the core's busy
        /// percentage.
        /// </summary>
        private void CalculateCurrentCpuUsageForCore(int core)
        {
            foreach (var kv in _cpuUsageByCoreAndProcess[core])
            {
                if (_currentCpuUsagePerProcess.ContainsKey(kv.Key))
                    _currentCpuUsagePerProcess[kv.Key] += kv.Value * Constants.CpuCorePercent;
                else
                    _currentCpuUsagePerProcess[kv.Key] = kv.Value * Constants.CpuCorePercent;
            }

            // Pid 0 is treated as idle time, so busy percentage is (1 - idle) * 100. For example,
            // idle 0.3 gives 70. A core with events but no pid 0 entry was busy throughout (100); a
            // core with no events in the interval had no slice charged to a process, so it is idle (0).
            if (_cpuUsageByCoreAndProcess[core].ContainsKey(0))
            {
                if ((_cpuUsageByCoreAndProcess[core][0] < 0) || (_cpuUsageByCoreAndProcess[core][0] > 100))
                {
                    Log.Info(LogModule.Optimization, "CalculateCurrentCpuUsageForCore <0 or >100: " + _cpuUsageByCoreAndProcess[core][0] + " | core: " + core, false);
                }

                // Math.Max holds the result at 0 when the idle fraction exceeds 1.
                _currentCpuUsagePerCore[core] = Math.Max(0, (1 - _cpuUsageByCoreAndProcess[core][0]) * 100);
            }
            else
                _currentCpuUsagePerCore[core] = _cpuUsageByCoreAndProcess[core].Count > 0 ? 100 : 0;
        }

        /// <summary>
        /// Adds context switched event information to the appropriate core.
        /// </summary>
        /// <param name="data">ETW Trace event.</param>
        public void Kernel_CSwitch(TraceEvent data)
        {
            _log.LogEvent();
            // Events that are not CSwitchTraceData, or whose processor number does not index the
            // current set, are dropped.
            var cSwitchEvent = data as CSwitchTraceData;

            if (cSwitchEvent is null || 
                cSwitchEvent.ProcessorNumber < 0 ||
                cSwitchEvent.ProcessorNumber >= _CSwitchEventsToFill.Length)
            {
                return;
            }

            // _CSwitchEventsToFill is read at the moment of the call, so the event lands in
            // whichever set the latest swap left in place.
            _CSwitchEventsToFill[cSwitchEvent.ProcessorNumber].Add(new ContextSwitchEvent
            {
                OPid = cSwitchEvent.OldProcessID,
                TimeStamp = cSwitchEvent.TimeStamp
            });
        }
        private void RecordedUtility(TraceEvent data)
        {
            _sl_ru.LogEvent();
            // Each cast unboxes a payload value taken by position, so that value must be stored as
            // exactly the type it is cast to.
            PerformanceLog.LogCPU((byte)data.PayloadValue(9), (int)data.PayloadValue(3), (long)data.PayloadValue(1), (long)data.PayloadValue(2), (long)data.PayloadValue(11));
        }
    }
}
