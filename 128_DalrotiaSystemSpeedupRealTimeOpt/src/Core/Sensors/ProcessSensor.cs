/*
 * Tracks running processes and the foreground process in the knowledge base. Processes already
 * running when tracing starts arrive as rundown events and are added at once. New processes are
 * queued by the start handler and added by a dedicated worker thread, which raises a process start
 * trigger for each one; stop events remove the process. Every 30 ms the timer asks the client pipe
 * for the foreground pid and, when it changes, updates system and process info and raises a
 * foreground change trigger.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Utilities;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using System;
using System.Collections.Concurrent;
using System.Management;
using System.Threading;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Sensors
{
    public class ProcessSensor : SensorBase, IDisposable
    {
        private ClientPipe _pipe = new ClientPipe();

        // Kernel events events
        private PerformanceLog _log_dcStart;
        private PerformanceLog _log_Start;
        private PerformanceLog _log_End;

        /// <summary>
        /// Woken through _updateKB, it drains _kbUpdateQueue until the queue is empty or disposal
        /// begins.
        /// </summary>
        private Thread _kbUpdateWorker;
        private ConcurrentQueue<ProcInfo> _kbUpdateQueue = new ConcurrentQueue<ProcInfo>();
        private ManualResetEvent _updateKB = new ManualResetEvent(false);

        /// <summary>
        /// Polls the foreground process every 30 ms instead of the base 1000 ms.
        /// </summary>
        protected override int UpdateTimerInterval => 30;

        protected override void InitKernelSessionEvents()
        {
            _log_dcStart = new PerformanceLog("Kernel_ProcessDCStart");
            _log_Start = new PerformanceLog("Kernel_ProcessStart");
            _log_End = new PerformanceLog("Kernel_ProcessStop");

            ETWProvider.RegisterSensorToKernelEvent("ProcessDCStart", Kernel_ProcessDCStart);
            ETWProvider.RegisterSensorToKernelEvent("ProcessStart", Kernel_ProcessStart);
            ETWProvider.RegisterSensorToKernelEvent("ProcessStop", Kernel_ProcessStop);
        }

        protected override void InitUserSessionEvents()
        {
            // not implemented
        }

        public ProcessSensor()
        {
            _kbUpdateWorker = new Thread(c =>
            {
                while (!_disposeEvent.WaitOne(0))
                {
                    _updateKB.WaitOne();
                    // The event is reset right after waking, before draining. A Set that arrives
                    // during the drain stays signalled, so its item is taken either in this pass
                    // or in the next one.
                    _updateKB.Reset();

                    _log.LogEvent();
                    _log.StartLogTimer();

                    while (_kbUpdateQueue.TryDequeue(out ProcInfo item))
                    {
                        // Stops partway through the queue once disposal begins; the remaining
                        // items are not added.
                        if (_disposeEvent.WaitOne(0))
                        {
                            break;
                        }

                        KnowledgeBase.AddProcInfo(item);

                        TriggerSensor(new ProcessStartTrigger { Pid = item.ProcessId });
                    }

                    _log.StopLogTimer();
                }
            });
            _kbUpdateWorker.Priority = ThreadPriority.AboveNormal;
            _kbUpdateWorker.Start();
        }

        /// <summary>
        /// Order matters here: base.Dispose stops the timer and sets _disposeEvent before the
        /// worker is woken. The worker's loop check then sees disposal and exits, and Join waits
        /// for it to finish.
        /// </summary>
        public override void Dispose()
        {
            _pipe?.Dispose();

            base.Dispose();

            _updateKB.Set(); // Wake up worker thread
            _kbUpdateWorker.Join();
        }

        protected override void TimerElapsed()
        {
            var sysInfo = KnowledgeBase.GetSysInfo();

            var currentFg = _pipe.GetForegroundPid();
            var previousFg = sysInfo.ForegroundProcessCurrent;

            // Nothing happens while the same process stays in front.
            if (currentFg != previousFg)
            {
                _log.LogEvent();

                sysInfo.ForegroundProcessCurrent = currentFg;
                sysInfo.ForegroundProcessPrev = previousFg;

                var currentFgProcInfo = KnowledgeBase.GetProcInfo(currentFg);
                if (currentFgProcInfo != null)
                {
                    currentFgProcInfo.LastTimeForeground = DateTime.Now;
                    // The new foreground process is flagged for a start boost both in its live
                    // entry and in the saved entry kept under its process name.
                    currentFgProcInfo.AddFlag(Flags.StartBoost);

                    KnowledgeBase.GetSavedProcInfo(currentFgProcInfo.ProcessName).AddFlag(Flags.StartBoost);
                }

                var prevFgProcInfo = KnowledgeBase.GetProcInfo(previousFg);
                if (prevFgProcInfo != null)
                {
                    // For the process that has just left the foreground, this records the last
                    // time it was in front.
                    prevFgProcInfo.LastTimeForeground = DateTime.Now;
                }

                //Call sensor events
                TriggerSensor(new ForegroundChangeTrigger()
                {
                    CurrentForegroundPid = currentFg,
                    PreviousForegroundPid = previousFg
                });
            }
        }

        /// <summary>
        /// Handles rundown events for processes that are running when the session starts. They are
        /// added synchronously on the event thread. A registry flag trigger follows only if the
        /// info just added carries an always-boost or always-throttle flag.
        /// </summary>
        public void Kernel_ProcessDCStart(TraceEvent data)
        {
            _log_dcStart.LogEvent();
            _log_dcStart.StartLogTimer();

            var psData = data as ProcessTraceData;

            Log.Spam(LogModule.Sensors, "> Process rundown: " + psData.ProcessName + " (" + psData.ProcessID + ")");

            var procInfo = new ProcInfo
            {
                ProcessName = psData.ProcessName,
                ProcessId = psData.ProcessID,
                ParentProcessId = psData.ParentID
            };
            KnowledgeBase.AddProcInfo(procInfo);

            // Call RegistryFlagSensor
            if (procInfo.HasFlag(Flags.AlwaysBoost) || procInfo.HasFlag(Flags.AlwaysThrottle))
            {
                TriggerSensor(new ProcessRegistryFlagsChangeTrigger() { ProcInfo = procInfo });
            }

            _log_dcStart.StopLogTimer();
        }

        /// <summary>
        /// Only queues the new process; adding it to the knowledge base and raising the start
        /// trigger happen on _kbUpdateWorker.
        /// </summary>
        public void Kernel_ProcessStart(TraceEvent data)
        {
            _log_Start.LogEvent();
            _log_Start.StartLogTimer();

            var psData = data as ProcessTraceData;

            Log.Spam(LogModule.Sensors, "> Process start: " + psData.ProcessName + " (" + psData.ProcessID + ")");

            var procInfo = new ProcInfo
            {
                ProcessName = psData.ProcessName,
                ProcessId = psData.ProcessID,
                ParentProcessId = psData.ParentID
            };

            // Update knowledge base in a different thread
            _kbUpdateQueue.Enqueue(procInfo);
            // The item is enqueued before the Set, so it is already in the queue when the worker
            // wakes.
            _updateKB.Set();

            _log_Start.StopLogTimer();
        }

        public void Kernel_ProcessStop(TraceEvent data)
        {
            _log_End.LogEvent();
            _log_End.StartLogTimer();

            var psData = data as ProcessTraceData;

            Log.Spam(LogModule.Sensors, "> Process end:  (" + psData.ProcessID + ") with exit code: " + psData.ExitStatus);

            // Removes both the process entry and any crash restore info kept for it.
            KnowledgeBase.RemoveProcInfo(psData.ProcessID, psData.ParentID);
            KnowledgeBase.RemoveCrashRestoreInfo(psData.ProcessID);

            _log_End.StopLogTimer();
        }
    }
}
