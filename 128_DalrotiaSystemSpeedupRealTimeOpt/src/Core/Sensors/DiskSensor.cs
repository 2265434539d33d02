/*
 * Measures how busy each fixed disk is, overall and per process, from kernel disk read and write
 * events. Kernel_DiskIO appends each IO to a per-disk list in whichever set is being filled. Each
 * timer tick swaps in the other set, so new events land in empty lists while the filled ones are
 * turned first into per-process time shares and then into percentages. The results are written to
 * the knowledge base and reported as the highest per-disk figure. Disk ids index arrays sized by
 * the number of fixed drives the constructor found.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Sensors
{
    public class DiskSensor : SensorBase, IDisposable
    {
        /// <summary>
        /// One IO as recorded from the event: its process, the event time (treated as the IO's end)
        /// and how long the disk spent serving it.
        /// </summary>
        private struct DiskEvent
        {
            public int ProcessId;
            public DateTime TimeStamp;
            public double DiskServiceTimeMSec;
        }

        /// <summary>
        /// Points at either _diskUsageEventsA or _diskUsageEventsB; the event handler writes to the
        /// set it points at while the timer reads the other one.
        /// </summary>
        private List<DiskEvent>[] _diskUsageEventsToFill;
        private List<DiskEvent>[] _diskUsageEventsA;
        private List<DiskEvent>[] _diskUsageEventsB;

        /// <summary>
        /// Rebuilt on each tick; a value is the fraction of the sample period that the process kept
        /// the disk busy, so 0.25 means a quarter of the period.
        /// </summary>
        private Dictionary<int, double>[] _diskUsageByDiskAndProcess; // Disk id -> [Process id -> usage (0..1)]

        private Dictionary<int, double> _currentDiskUsageTotalPerDisk; // Disk id -> Usage
        private Dictionary<int, double> _currentDiskUsagePerProcess; // Process id -> Usage

        private int _diskCount;
        /// <summary>
        /// Start of the current sample period; set at construction and moved forward to the time of
        /// each calculation.
        /// </summary>
        private DateTime _lastCalcTimestamp = DateTime.Now;

        protected override void InitKernelSessionEvents()
        {
            // With no fixed drive found there are no lists to fill, so no disk events are
            // subscribed.
            if (_diskCount > 0)
            {
                ETWProvider.RegisterSensorToKernelEvent("DiskIORead", Kernel_DiskIO);
                ETWProvider.RegisterSensorToKernelEvent("DiskIOWrite", Kernel_DiskIO);
            }
        }

        protected override void InitUserSessionEvents()
        {
        }

        public DiskSensor()
        {
            // Get number of logical disks
            try
            {
                foreach (var di in DriveInfo.GetDrives())
                {
                    if (di.DriveType == DriveType.Fixed)
                    {
                        // Only fixed drives are counted, and _diskCount sets the length of every
                        // per-disk array below.
                        ++_diskCount;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.Sensors, "Init DiskSensor exception: " + e.Message);
                return;
            }

            _diskUsageEventsA = new List<DiskEvent>[_diskCount];
            _diskUsageEventsB = new List<DiskEvent>[_diskCount];
            _diskUsageEventsToFill = _diskUsageEventsA;

            _diskUsageByDiskAndProcess = new Dictionary<int, double>[_diskCount];

            for (var i = 0; i < _diskCount; i++)
            {
                // Each list starts with room for 20000 events, so a busy period seldom has to grow
                // it.
                _diskUsageEventsA[i] = new List<DiskEvent>(20000);
                _diskUsageEventsB[i] = new List<DiskEvent>(20000);
                _diskUsageByDiskAndProcess[i] = new Dictionary<int, double>();
            }

            _currentDiskUsageTotalPerDisk = new Dictionary<int, double>();
            _currentDiskUsagePerProcess = new Dictionary<int, double>();
        }

        /// <summary>
        /// The order of steps matters: CalculateCurrentDiskUsage reads the shares that
        /// CalcDiskUsageInPercent has just built, and UpdateKnowledge publishes what
        /// CalculateCurrentDiskUsage has just filled. The Interlocked.Exchange swap returns the set
        /// events were going into and points the handler at the other set.
        /// </summary>
        protected override void TimerElapsed()
        {
            // Swap lists
            var filledDiskEvents = Interlocked.Exchange(ref _diskUsageEventsToFill, _diskUsageEventsToFill == _diskUsageEventsA ? _diskUsageEventsB : _diskUsageEventsA);

            // Calculate disk usage
            CalcDiskUsageInPercent(filledDiskEvents);
            CalculateCurrentDiskUsage();

            // Update knowledge base
            UpdateKnowledge();

            // Call sensor events
            TriggerSensor(new IoPriorityChangeTrigger
            {
                CurrentHighestDiskUsage = _currentDiskUsageTotalPerDisk.Values.Max(),
            });
        }

        /// <summary>
        /// Sums, per disk and process, how much of each IO falls between _lastCalcTimestamp and
        /// now, divided by the length of that period. Example: a 1000 ms period is 10,000,000
        /// ticks. An IO ending inside it with a 5 ms service time adds 50,000 ticks, or 0.005. One
        /// that began 2 ms before the period and ended 3 ms into it adds only 30,000 ticks, or
        /// 0.003.
        /// </summary>
        private void CalcDiskUsageInPercent(List<DiskEvent>[] filledDiskEvents)
        {
            var currentTimestamp = DateTime.Now;
            var samplePeriod = currentTimestamp - _lastCalcTimestamp;

            for (int diskIndex = 0; diskIndex < filledDiskEvents.Length; ++diskIndex)
            {
                var eventList = filledDiskEvents[diskIndex];
                var diskUsage = _diskUsageByDiskAndProcess[diskIndex];

                // Reset disk usage
                diskUsage.Clear();

                // Calc disk usage per process
                int start = 0;

                int last = eventList.Count - 1;

                if (last >= 0)
                {
                    for (int i = start; i <= last; ++i)
                    {
                        var evt = eventList[i];
                        var timestampsTicks = evt.TimeStamp.Ticks;
                        var processId = evt.ProcessId;
                        // The service time is converted to ticks before truncation, so
                        // sub-millisecond IOs still count.
                        var startTicks = timestampsTicks - (long)(evt.DiskServiceTimeMSec * TimeSpan.TicksPerMillisecond);

                        // Calc period of IO
                        long period;

                        // Each clipping branch needs the IO to straddle a boundary; an IO lying
                        // wholly inside the period, or wholly before it, falls through to the last
                        // branch and counts in full.
                        if (startTicks < _lastCalcTimestamp.Ticks && timestampsTicks > _lastCalcTimestamp.Ticks)
                        {
                            // Started before current period -> count period since last period
                            period = timestampsTicks - _lastCalcTimestamp.Ticks;
                        }
                        else if (timestampsTicks > currentTimestamp.Ticks && startTicks < currentTimestamp.Ticks)
                        {
                            // Ended after current period -> count time until current period
                            period = currentTimestamp.Ticks - startTicks;
                        }
                        else
                        {
                            // Started and ended during current period or during last calc period -> count whole period
                            period = timestampsTicks - startTicks;
                        }

                        // Update disk usage for this process
                        if (diskUsage.ContainsKey(processId))
                        {
                            diskUsage[processId] += period / (double)samplePeriod.Ticks;
                        }
                        else
                        {
                            diskUsage[processId] = period / (double)samplePeriod.Ticks;
                        }
                    }

                    // Emptying the list after reading it leaves it ready for when the next swap
                    // hands it back to the event handler.
                    eventList.Clear();
                }
            }

            // The next period begins where this one ended, so periods neither overlap nor leave
            // gaps.
            _lastCalcTimestamp = currentTimestamp;
        }

        /// <summary>
        /// A process's figure is its highest percentage on any single disk, while a disk's figure
        /// is the sum over all its processes, capped at 100. Example: shares of 0.3 on disk 0 and
        /// 0.5 on disk 1 give the process 50; two processes with 0.7 and 0.6 on one disk give that
        /// disk 130, capped to 100.
        /// </summary>
        private void CalculateCurrentDiskUsage()
        {
            _currentDiskUsagePerProcess.Clear();

            for (var i = 0; i < _diskUsageByDiskAndProcess.Length; ++i)
            {
                foreach (var u in _diskUsageByDiskAndProcess[i])
                {
                    if (_currentDiskUsagePerProcess.ContainsKey(u.Key))
                    {
                        if (_currentDiskUsagePerProcess[u.Key] < u.Value * 100.0)
                        {
                            _currentDiskUsagePerProcess[u.Key] = u.Value * 100.0;
                        }
                    }
                    else
                    {
                        _currentDiskUsagePerProcess[u.Key] = u.Value * 100.0;
                    }
                }

                // Per-disk entries are overwritten rather than cleared, so every disk index keeps
                // its key across ticks.
                _currentDiskUsageTotalPerDisk[i] = Math.Min(100, _diskUsageByDiskAndProcess[i].Values.Sum() * 100.0);
            }
        }

        /// <summary>
        /// Hands over the per-disk dictionary object itself to the system info. Each running
        /// process known to the knowledge base gets its percentage, or 0 if it did no disk IO this
        /// period.
        /// </summary>
        private void UpdateKnowledge()
        {
            var sysInfo = KnowledgeBase.GetSysInfo();

            sysInfo.DiskUsageCurrent = _currentDiskUsageTotalPerDisk;

            foreach (var pid in KnowledgeBase.GetRunningPids())
            {
                var procInfo = KnowledgeBase.GetProcInfo(pid);

                if (procInfo != null)
                {
                    if (_currentDiskUsagePerProcess.ContainsKey(pid))
                    {
                        procInfo.DiskUsageCurrent = _currentDiskUsagePerProcess[pid];
                    }
                    else
                    {
                        procInfo.DiskUsageCurrent = 0;
                    }
                }
            }
        }

        public void Kernel_DiskIO(TraceEvent data)
        {
            _log.LogEvent();

            var diskIOData = data as DiskIOTraceData;
            var diskId = diskIOData.DiskNumber;

            // Events for disk numbers at or beyond the fixed-drive count are dropped, because no
            // list exists for them.
            if (diskId >= _diskCount)
            {
                return;
            }

            // Writes to whichever set the last swap left in _diskUsageEventsToFill.
            _diskUsageEventsToFill[diskId].Add(new DiskEvent
            {
                ProcessId = diskIOData.ProcessID,
                TimeStamp = diskIOData.TimeStamp,
                DiskServiceTimeMSec = diskIOData.DiskServiceTimeMSec,
            });
        }
    }
}
