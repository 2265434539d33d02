/*
 * Switches background processes between very low and default I/O priority depending on disk load.
 * It records the chosen level in OptInfo.IoPriorityOpt, so processes are touched only when the
 * level changes. The foreground process tree, excluded processes and those with boost flags are
 * left alone, and a failure on one process is logged without stopping the rest.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies
{
  internal class StrategyIoPriorityChange : StrategyBase<IoPriorityChangeTrigger>
  {
    /// <summary>
    /// Above 75% disk usage, non-foreground processes are moved to very low I/O priority. Otherwise
    /// the stored setting is cleared and default I/O priorities are restored.
    /// </summary>
    protected override bool Execute(IoPriorityChangeTrigger param)
    {
      ProcessIoPriority? ioPriorityOpt = KnowledgeBase.GetOptInfo().IoPriorityOpt;
      ProcessIoPriority? newPriority = ioPriorityOpt;
      // Strictly greater than 75: at exactly 75.0 the target is null, meaning restore defaults.
      if ((double) param.CurrentHighestDiskUsage > 75.0)
      {
        newPriority = new ProcessIoPriority?(ProcessIoPriority.VeryLow);
      }
      else
      {
        newPriority = new ProcessIoPriority?();
      }
      ProcessIoPriority? targetPriority = newPriority;
      ProcessIoPriority? previousPriority = ioPriorityOpt;
      // Equal when both are null or both hold the same value; e.g. stored VeryLow with usage 90
      // gives VeryLow again, so nothing is applied and false is returned.
      if (targetPriority.GetValueOrDefault() == previousPriority.GetValueOrDefault() & targetPriority.HasValue == previousPriority.HasValue)
        return false;
      // Stored before the loop, so the new level counts as applied even if some processes fail
      // below.
      KnowledgeBase.GetOptInfo().IoPriorityOpt = newPriority;
      // The foreground process and its children come from the current SysInfo and are exempt from
      // both throttling and restoring.
      List<int> foregroundPids = KnowledgeBase.GetPidAndChildren(KnowledgeBase.GetSysInfo().ForegroundProcessCurrent);
      foreach (int pid in KnowledgeBase.GetRunningPids())
      {
        ProcInfo procInfo = KnowledgeBase.GetProcInfo(pid);
        if (procInfo != null && !procInfo.HasFlag(Flags.Exclude) && !foregroundPids.Contains(pid))
        {
          newPriority = targetPriority;
          ProcessIoPriority priority = ProcessIoPriority.VeryLow;
          // Skips AlwaysBoost processes when throttling and BoostNoThrottle processes in both
          // directions. AlwaysThrottle processes are skipped when restoring, so they stay
          // throttled.
          if (!(newPriority.GetValueOrDefault() == priority & newPriority.HasValue && procInfo.HasFlag(Flags.AlwaysBoost)) && !procInfo.HasFlag(Flags.BoostNoThrottle) && (targetPriority.HasValue || !procInfo.HasFlag(Flags.AlwaysThrottle)))
          {
            try
            {
              // A null target restores each process's own default rather than one shared level.
              if (!targetPriority.HasValue)
                this.IoPriorityOptimization.Execute(procInfo, (object) procInfo.ProcessIoPriorityDefault);
              else
                this.IoPriorityOptimization.Execute(procInfo, (object) ProcessIoPriority.VeryLow);
            }
            catch (Exception ex)
            {
              Log.Warning(LogModule.RTO, "StrategyIoPriorityChange.Execute exception: " + ex.Message + " | pid: " + pid.ToString() + " | newPriority: " + targetPriority.ToString());
            }
          }
        }
      }
      if (!targetPriority.HasValue)
      {
        Log.Spam(LogModule.RTO, "> StrategyIoPriorityChange: Restored IO priority");
        Helper.DebugLog("> StrategyIoPriorityChange: Restored IO priority");
      }
      else
      {
        Log.Spam(LogModule.RTO, "> StrategyIoPriorityChange: Changed io priority to very low");
        Helper.DebugLog("> StrategyIoPriorityChange: Changed IO priority to very low");
      }
      // Counted once per level change, not per process touched.
      KnowledgeBase.GetOptInfo().OptCount++;
      return true;
    }
  }
}
