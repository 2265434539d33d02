using System;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using System.Linq;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies
{
	/// <summary>
	/// Applies priority policy to a newly started process, trims idle working sets when RAM is low,
	/// and can give the process a timed start boost.
	/// </summary>
	public class StrategyProcessStart : StrategyBase<ProcessStartTrigger>
    {
        /// <summary>
        /// Executes Strategy for this trigger.
        /// </summary>
        /// <param name="param">Trigger object that encapsulates the information as to why the strategy is being executed.</param>
        /// <returns>True if the strategy resulted in an optimization.</returns>
        protected override bool Execute(ProcessStartTrigger param)
		{
			var startedProcId = param.Pid;

            Log.Spam(LogModule.Optimization, "DecisionProcessStart Id: " + startedProcId);

            // A negative pid cannot identify a process, so it is rejected before the knowledge
            // base lookup.
            if (startedProcId < 0)
			{
				Log.Spam(LogModule.Optimization, "DecisionProcessStart startedProcId <0: " + startedProcId);
				return false;
			}

			var procInfo = KnowledgeBase.GetProcInfo(startedProcId);

			if (procInfo is null || procInfo.HasFlag(Flags.Exclude))
				return false;

			try
			{
                // The process may already have exited by the time the start event is handled.
                if (procInfo?.IsRunning != true)
					return false;

                // Check if we are reacting to a start while low on ram
                CheckForRamTrim(procInfo);

                // Fixed boost and throttle flags take precedence over the start boost, so such
                // processes never get the timed boost.
                if (procInfo.HasFlag(Flags.AlwaysBoost))
                {
                    ProcessPriorityOptimization.Execute(procInfo, PriorityClass.AboveNormal);
                    IoPriorityOptimization.Execute(procInfo, ProcessIoPriority.Normal);
                    StrategyHelper.ApplyOngoingProcessorAffinityOptimization(procInfo);
                }
                else if (procInfo.HasFlag(Flags.AlwaysThrottle))
                {
                    ProcessPriorityOptimization.Execute(procInfo, PriorityClass.Idle);
                    IoPriorityOptimization.Execute(procInfo, ProcessIoPriority.VeryLow);
                    StrategyHelper.ApplyOngoingProcessorAffinityOptimization(procInfo);
                }
                else if (CheckForStartBoost(procInfo))
                {
                    StrategyHelper.ApplyOngoingProcessorAffinityOptimization(procInfo);
                    
                    // This call blocks the strategy for up to 10 seconds while the boost runs.
                    ApplyStartBoost(procInfo);
                }
                else
                {
                    // Do optimization outside of Windows decay time to make sure we "win".
                    StrategyHelper.ApplyOngoingProcessPriorityOptimization(procInfo);
                    StrategyHelper.ApplyOngoingProcessorAffinityOptimization(procInfo);
                    StrategyHelper.ApplyOngoingIoPriorityOptimization(procInfo);
                }

                // This point is reached only after every branch has completed without throwing.
                KnowledgeBase.GetOptInfo().OptCount++;

                return true;
			}
			catch (Exception e)
			{
				Log.Warning(LogModule.Optimization, "DecisionProcessStart exception: " + e.Message);
			}

			return false;
		}

        /// <summary>
        /// Checks if Start event occured while under ram pressure, if so, triggers working set trim on all idle-affected processe
        /// </summary>
        /// <param name="procInfo">Process to evaluate</param>
        private void CheckForRamTrim(ProcInfo procInfo)
        {
            // Trimming happens only when a threshold is configured for the started process and
            // available memory has fallen to or below it. A null threshold disables trimming.
            if (procInfo.RamWorkingSetStartMB != null && ComputerInfoWrapper.GetAvailablePhysicalMemoryMb() <= procInfo.RamWorkingSetStartMB)
            {
                // Working set trimming
                var availableRamSortedWsd = KnowledgeBase.GetRunningPidsSortedByPrivateRam().ToArray();
                // maxK is the last index to visit. An empty list gives -1, so the loop does not
                // run.
                var maxK = availableRamSortedWsd.Length - 1;

                // Windows 7 has limited API calls for querying processes
                if (!Constants.IsWin10)
                    maxK = Math.Min(15, maxK);

                // Candidates come from the private-RAM ordering, and each pass re-checks memory so
                // trimming stops once enough is free.
                for (var i = 0; i <= maxK; i++)
                {
                    if (availableRamSortedWsd[i].Value.HasFlag(Flags.Exclude))
                        continue;

                    var procToTrim = availableRamSortedWsd[i].Value;

                    // Exclude foreground apps, as they may be faulty for various reasons
                    var fgTime = procToTrim.LastTimeForeground;
                    // Processes that were in the foreground within NoRamTrimIfRecentlyInFg are
                    // skipped. A process never in the foreground has MinValue here, so it always
                    // qualifies.
                    if (DateTime.Now - fgTime > Constants.NoRamTrimIfRecentlyInFg)
                    {
                        if (procToTrim?.IsRunning == true)
                        {
                            if (EvaluateProcessWorkingSet(procToTrim))
                                WorkingSetOptimization.Execute(procToTrim, true);
                        }
                    }

                    if (i >= maxK)
                        break;

                    // The loop stops when available memory reaches the threshold again, which
                    // limits how many processes are trimmed.
                    if (ComputerInfoWrapper.GetAvailablePhysicalMemoryMb() >= procInfo.RamWorkingSetStartMB)
                        break;
                }
            }
        }

        /// <summary>
        /// Evaluates if a trim would be useful.
        /// Memory values are refreshed if they are outdated.
        /// </summary>
        /// <param name="procToTrim">Process to evaluate</param>
        /// <returns>True if trim should be applied</returns>
        private bool EvaluateProcessWorkingSet(ProcInfo procToTrim)
        {
            try
            {
                var workingSet = procToTrim.RamWorkingSetMB;
                var privateWorkingSet = procToTrim.RamPrivateWorkingSetMB;

                // Memory figures are refreshed only when stale, because querying them costs an API
                // call per process.
                if (DateTime.Now - procToTrim.RamTimestamp > Constants.RefreshRamValuesIfOlderThan)
                {
                    procToTrim.UpdateProcessMemoryInformation();
                    workingSet = procToTrim.RamWorkingSetMB;
                    privateWorkingSet = procToTrim.RamPrivateWorkingSetMB;
                }

                // A trim is worthwhile only if private memory exceeds a third of the working set.
                // For example, 100 MB WS with 40 MB private trims, 30 MB does not. Integer
                // division applies if the properties are integral.
                if (privateWorkingSet > workingSet / 3)
                    return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.Optimization, "EvaluateProcessWorkingSet exception: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Checks whether the process should get a start boost and marks it for boosting.
        /// </summary>
        /// <param name="procInfo">The process that was started.</param>
        /// <returns>True if the process should be boosted.</returns>
        private bool CheckForStartBoost(ProcInfo procInfo)
        {
            // Once StartBoost is set, the process and its saved per-name entry are boosted on
            // every later start without re-checking.
            if (!procInfo.HasFlag(Flags.StartBoost))
            {
                // Check so we don't boost on process creation under certain circumstances.
                if (procInfo.LastTimeForeground == DateTime.MinValue && !KnowledgeBase.GetPidAndChildren(KnowledgeBase.GetSysInfo().ForegroundProcessCurrent).Contains(procInfo.ProcessId))
                {
                    // A process that has never been foreground and is not a child of the current
                    // foreground process is treated as a background start and gets no boost.
                    Log.Spam(LogModule.Optimization, "CheckForStartBoost: no boost for: " + procInfo.ProcessName + " (" + procInfo.ProcessId + "))" + " - process has never been in foreground");
                    return false;
                }

                procInfo.AddFlag(Flags.StartBoost);
                // The flag is also stored on the saved info by process name, so later instances of
                // the same program get the start boost too.
                KnowledgeBase.GetSavedProcInfo(procInfo.ProcessName).AddFlag(Flags.StartBoost);
            }

            Log.Spam(LogModule.Optimization, "CheckForStartBoost true (boosting: " + procInfo.ProcessName + " (" + procInfo.ProcessId + "))");
            return true;
        }

        /// <summary>
        /// Applies start process boost optimization.
        /// </summary>
        /// <param name="procInfo">Process boost info.</param>
        private void ApplyStartBoost(ProcInfo procInfo)
        {
            ProcessPriorityOptimization.Execute(procInfo, PriorityClass.AboveNormal);
            IoPriorityOptimization.Execute(procInfo, ProcessIoPriority.Normal);

            Log.Spam(LogModule.Optimization, "Boosting process start of " + procInfo.ProcessName);
            Helper.DebugLog("Boosting process start of " + procInfo.ProcessName);

            // Stop Performance tracking while waiting for event to complete
            _log.StopLogTimer();
            // WaitOne returns true if dispose is signalled, and then the boost is left in place. A
            // timeout of 10 s means the boost ends normally.
            if (!_disposeEvent.WaitOne(10 * 1000))
            {
                _log.StartLogTimer();
                // The timer is stopped on every exit path so that the wait time is not counted as
                // work.
                if (procInfo?.IsRunning != true)
                {
                    _log.StopLogTimer();
                    return;
                }

                // Skip if currently in foreground
                if (KnowledgeBase.GetPidAndChildren(KnowledgeBase.GetSysInfo().ForegroundProcessCurrent).Contains(procInfo.ProcessId))
                {
                    _log.StopLogTimer();
                    return;
                }

                // Time to end the boost
                Log.Spam(LogModule.Optimization, "Starboost end for: " + procInfo.ProcessName + " (" + procInfo.ProcessId + ")");
                // Defaults are restored first so that the ongoing rules below start from a known
                // baseline.
                ProcessPriorityOptimization.Execute(procInfo, procInfo.ProcessPriorityDefault);
                IoPriorityOptimization.Execute(procInfo, procInfo.ProcessIoPriorityDefault);

                // Do optimization outside of Windows decay time to make sure we "win".
                StrategyHelper.ApplyOngoingProcessPriorityOptimization(procInfo);
                StrategyHelper.ApplyOngoingProcessorAffinityOptimization(procInfo);
                StrategyHelper.ApplyOngoingIoPriorityOptimization(procInfo);

                _log.StopLogTimer();
            }
        }
    }
}
