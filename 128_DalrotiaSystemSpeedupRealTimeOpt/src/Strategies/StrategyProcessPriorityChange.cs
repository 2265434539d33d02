/*
 * Switches background processes between Idle and default CPU priority depending on total CPU load.
 * It stores the chosen level in OptInfo.PriorityOpt, so processes are touched only when the level
 * changes. The foreground process tree and excluded processes are never changed, and boost flags
 * decide which other processes are skipped.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies
{
  public class StrategyProcessPriorityChange : StrategyBase<ProcessPriorityChangeTrigger>
  {
    /// <summary>
    /// Above 75% total CPU, non-foreground processes are set to Idle priority; otherwise their default
    /// priority is restored.
    /// </summary>
    protected override bool Execute(ProcessPriorityChangeTrigger param)
    {
      PriorityClass? priorityOpt = KnowledgeBase.GetOptInfo().PriorityOpt;
      PriorityClass? newPriority = priorityOpt;
      // Strictly greater than 75 selects Idle; 75.0 or below means restore, stored as null.
      if ((double) param.CurrentCpuUsageTotal > 75.0)
      {
        newPriority = new PriorityClass?(PriorityClass.Idle);
      }
      else
      {
        newPriority = new PriorityClass?();
      }
      PriorityClass? targetPriority = newPriority;
      PriorityClass? previousPriority = priorityOpt;
      // Equal when both are null or both hold the same class; e.g. stored null with usage 40 gives
      // null again and returns false without touching any process.
      if (targetPriority.GetValueOrDefault() == previousPriority.GetValueOrDefault() & targetPriority.HasValue == previousPriority.HasValue)
        return false;
      Log.Spam(LogModule.RTO, string.Format("> StrategyProcessPriorityChange: {0} -> {1}", (object) newPriority, (object) priorityOpt));
      // Stored before the loop, and there is no per-process catch here, so an exception from one
      // process leaves the new level recorded and skips the remaining processes.
      KnowledgeBase.GetOptInfo().PriorityOpt = newPriority;
      List<int> foregroundPids = KnowledgeBase.GetPidAndChildren(KnowledgeBase.GetSysInfo().ForegroundProcessCurrent);
      foreach (int pid in KnowledgeBase.GetRunningPids())
      {
        ProcInfo procInfo = KnowledgeBase.GetProcInfo(pid);
        if (procInfo != null && !procInfo.HasFlag(Flags.Exclude) && !foregroundPids.Contains(pid))
        {
          previousPriority = targetPriority;
          PriorityClass priority = PriorityClass.Idle;
          // When throttling, AlwaysBoost and BoostNoThrottle processes are skipped. When
          // restoring, AlwaysThrottle processes are skipped so they keep their throttled priority,
          // while BoostNoThrottle processes are restored like any other.
          if ((!(previousPriority.GetValueOrDefault() == priority & previousPriority.HasValue) || (!procInfo.HasFlag(Flags.AlwaysBoost) && !procInfo.HasFlag(Flags.BoostNoThrottle))) && (targetPriority.HasValue || !procInfo.HasFlag(Flags.AlwaysThrottle)))
          {
            if (!targetPriority.HasValue)
              this.ProcessPriorityOptimization.Execute(procInfo, (object) procInfo.ProcessPriorityDefault);
            else
              this.ProcessPriorityOptimization.Execute(procInfo, (object) PriorityClass.Idle);
          }
        }
      }
      if (!targetPriority.HasValue)
      { 
        Log.Spam(LogModule.RTO, "> StrategyProcessPriorityChange: Restored process priority");
        Helper.DebugLog("> StrategyProcessPriorityChange: Restored process priority");
      }
      else
      {
        Log.Spam(LogModule.RTO, "> StrategyProcessPriorityChange: Changed process priority to idle");
        Helper.DebugLog("> StrategyProcessPriorityChange: Changed process priority to idle");
      }
      // One increment per level change, however many processes were changed.
      KnowledgeBase.GetOptInfo().OptCount++;
      return true;
    }
  }
}
