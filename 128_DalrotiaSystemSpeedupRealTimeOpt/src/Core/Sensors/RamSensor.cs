/*
 * Collects memory figures into the knowledge base. Free physical memory is read on each timer
 * tick. Per-process working sets come from the kernel memory MemInfoWS event on Windows 10;
 * otherwise a thread polls one running process per second. Each process start is queued with its
 * time, and a background loop takes the entry 30 seconds later, records the working set as the
 * process's start size and blends it into the saved profile kept under the process name.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Sensors
{
    public class RamSensor : SensorBase, IDisposable
    {
        /// <summary>
        /// Filled in arrival order by Kernel_ProcessStart and emptied from the front by the
        /// handling loop.
        /// </summary>
        private ConcurrentQueue<ProcQeueItem> _queue = new ConcurrentQueue<ProcQeueItem>();

        // Kernel events
        private PerformanceLog _log_ProcStart;
        private PerformanceLog _log_ProcStartDue;
        private PerformanceLog _log_updateProcMem;

        /// <summary>
        /// Only created when not running on Windows 10.
        /// </summary>
        private Thread _win7ProcessWorkingSetThread;

        [Dependency]
        public ComputerInfoWrapper ComputerInfoWrapper { get; set; }

        protected override void InitKernelSessionEvents()
        {
            // Kernel events
            _log_ProcStart = new PerformanceLog("Kernel_ProcessStart");
            _log_ProcStartDue = new PerformanceLog("StartProcessStartHandlingLoop");
            _log_updateProcMem = new PerformanceLog("Kernel_MemoryProcessMemInfo");

            //ETW
            ETWProvider.RegisterSensorToKernelEvent("ProcessStart", Kernel_ProcessStart);
            // The loop starts with the kernel session, alongside the ProcessStart subscription
            // that feeds its queue.
            StartProcessStartHandlingLoop();
        }

        protected override void InitUserSessionEvents()
        {
            if (!Constants.IsWin10)
            {
                StartProcessWorkingSetThread();
            }
            else
            {
                ETWProvider.RegisterSensorToUserEvent("Microsoft-Windows-Kernel-Memory", "MemInfoWS", Kernel_MemoryProcessMemInfo);
            }
        }

        private void StartProcessWorkingSetThread()
        {
            // The thread first waits 5 seconds; if disposal comes during that wait, it ends
            // without polling.
            _win7ProcessWorkingSetThread = new Thread(() =>
            {
                Log.Spam(LogModule.Sensors, "Working set thread started");

                // Wait to start with working set thread so every process has started and updated process start ram usage information
                if (!_disposeEvent.WaitOne(5000))
                {
                    while (true)
                    {
                        // One process is updated per second, so a pass over n running processes
                        // takes about n seconds before the list is fetched again; disposal is
                        // checked after each process.
                        foreach (var pid in KnowledgeBase.GetRunningPids())
                        {
                            _log_updateProcMem.LogEvent();
                            _log_updateProcMem.StartLogTimer();

                            KnowledgeBase.GetProcInfo(pid)?.UpdateProcessMemoryInformation();

                            _log_updateProcMem.StopLogTimer();
                            if (_disposeEvent.WaitOne(1000))
                            {
                                return;
                            }
                        }
                    }
                }
            });
            _win7ProcessWorkingSetThread.Start();
        }

        public void Kernel_ProcessStart(TraceEvent data)
        {
            _log_ProcStart.LogEvent();

            var psData = data as ProcessTraceData;
            // Stamped with the time of handling, which the loop compares against its 30-second
            // cutoff.
            _queue.Enqueue(new ProcQeueItem { Pid = psData.ProcessID, TimeStamp = DateTime.Now });
        }

        /// <summary>
        ///     Prevents working set information from being wrong at process start. If an application or service does allocate
        ///     memory parallel to its actual load the information would be wrong for a period of time otherwise.
        /// </summary>
        private void StartProcessStartHandlingLoop()
        {
            TaskFactory.Start("StartProcessStartHandlingLoop", () =>
                {

                    while (!_disposeEvent.WaitOne(1000))
                    {
                        // Entries older than 30 seconds are due for processing.
                        var processTimeout = DateTime.Now.AddMilliseconds(-30000);

                        // Entries are queued in time order, so once the head is newer than the
                        // cutoff, every entry behind it is too, and the loop waits for the next
                        // second.
                        while (_queue.TryPeek(out var item) && item.TimeStamp < processTimeout)
                        {
                            _log_ProcStartDue.LogEvent();
                            _log_ProcStartDue.StartLogTimer();

                            if (_queue.TryDequeue(out item))
                            {
                                try
                                {
                                    var procInfo = KnowledgeBase.GetProcInfo(item.Pid);
                                    // Only a process still in the knowledge base whose memory
                                    // update reports success is recorded.
                                    if ((procInfo != null) && (procInfo.UpdateProcessMemoryInformation()))
                                    {
                                        procInfo.RamWorkingSetStartMB = procInfo.RamWorkingSetMB;

                                        // Update saved ram profile
                                        var savedProcInfo = KnowledgeBase.GetSavedProcInfo(procInfo.ProcessName);
                                        if (savedProcInfo.RamWorkingSetStartMB == null)
                                        {
                                            savedProcInfo.RamWorkingSetStartMB = procInfo.RamWorkingSetStartMB;
                                        }
                                        else
                                        {
                                            // The saved value moves halfway toward each new start
                                            // size, so recent starts weigh most: a saved 200 MB
                                            // and a new start of 100 MB give 150 MB, and a further
                                            // 100 MB start gives 125 MB.
                                            savedProcInfo.RamWorkingSetStartMB =
                                                (savedProcInfo.RamWorkingSetStartMB + procInfo.RamWorkingSetStartMB) / 2;
                                        }

                                        Log.Spam(LogModule.Sensors, "Updated saved ram (new: " + savedProcInfo.RamWorkingSetStartMB + "MB) for " + savedProcInfo.ProcessName + " (" + procInfo.ProcessId + ")");
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure for one process is logged, and the loop goes on to
                                    // the next entry.
                                    Log.Warning(LogModule.Sensors, "RamSensor Kernel_ProcessStart exception: " + e.Message);
                                }
                            }

                            _log_ProcStartDue.StopLogTimer();
                        }
                    }
                },
                null);
        }

        public void Kernel_MemoryProcessMemInfo(TraceEvent data)
        {
            _log_updateProcMem.LogEvent();
            _log_updateProcMem.StartLogTimer();

            // Cache now as a parameter for all processes instead of generating a new "now" for all processes
            var now = DateTime.Now;

            // The PayLoad is a dynamic so need to explicitly cast to the base type dictionary
            dynamic fields = data.PayloadValue(0);
            // The payload holds one entry per process, and each entry is read as a dictionary of
            // named fields.
            foreach (var field in fields)
            {
                IDictionary<string, object> fielddict = field;

                var pid = Convert.ToInt32(fielddict["ProcessID"]);
                var wsPageCount = Convert.ToInt64(fielddict["WorkingSetPageCount"]);
                var privWsPageCount = Convert.ToInt64(fielddict["PrivateWorkingSetPageCount"]);

                var procInfo = KnowledgeBase.GetProcInfo(pid);
                // Processes not in the knowledge base are skipped.
                if (procInfo != null)
                {
                    // Page counts become megabytes through the page size; with a 4096-byte page,
                    // 25,600 pages give 100 MB.
                    procInfo.RamWorkingSetMB = (wsPageCount * Constants.PageSize) / (1024.0 * 1024.0);
                    procInfo.RamPrivateWorkingSetMB = (privWsPageCount * Constants.PageSize) / (1024.0 * 1024.0);
                    procInfo.RamTimestamp = now;
                }
            }

            _log_updateProcMem.StopLogTimer();
        }

        protected override void TimerElapsed()
        {
            _log.LogEvent();
            // Runs at the base interval of 1000 ms.
            KnowledgeBase.GetSysInfo().RamUsageCurrentFreeMB = ComputerInfoWrapper.GetAvailablePhysicalMemoryMb();
        }

        /// <summary>
        /// A queued process start: its pid and the time the start was handled.
        /// </summary>
        private struct ProcQeueItem
        {
            public DateTime TimeStamp;
            public int Pid;
        }
    }
}
