/*
 * Moves the boost from the previous foreground process tree to the new one. The first phase resets
 * each process of the old tree to its default priorities, then reapplies the ongoing global
 * optimizations through StrategyHelper so it rejoins any active background throttling. The second
 * phase raises each process of the new tree to AboveNormal CPU and Normal I/O priority. Errors are
 * caught per process and per phase, so a failure while restoring never prevents the boost.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using System;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies
{
  public class StrategyProcessForegroundChange : StrategyBase<ForegroundChangeTrigger>
  {
    protected override bool Execute(ForegroundChangeTrigger param)
    {
      try
      {
        foreach (int prevPid in this.KnowledgeBase.GetPidAndChildren(param.PreviousForegroundPid))
        {
          try
          {
            Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker.ProcInfo procInfo = this.KnowledgeBase.GetProcInfo(prevPid);
            // AlwaysBoost and AlwaysThrottle processes keep their fixed treatment and are not
            // touched on the way out.
            if (procInfo != null && !procInfo.HasFlag(Flags.Exclude) && (!procInfo.HasFlag(Flags.AlwaysBoost) && !procInfo.HasFlag(Flags.AlwaysThrottle)))
            {
              // Defaults must come first: the helper calls below override them only when a global
              // option is active and otherwise leave them in place.
              this.ProcessPriorityOptimization.Execute(procInfo, (object) procInfo.ProcessPriorityDefault);
              this.IoPriorityOptimization.Execute(procInfo, (object) procInfo.ProcessIoPriorityDefault);
              this.StrategyHelper.ApplyOngoingProcessPriorityOptimization(procInfo);
              this.StrategyHelper.ApplyOngoingProcessorAffinityOptimization(procInfo);
              this.StrategyHelper.ApplyOngoingIoPriorityOptimization(procInfo);
              Log.Spam(LogModule.RTO, "> StrategyProcessForegroundChange: Restored and adjusted old foreground process " + procInfo.ProcessName + " (" + prevPid.ToString() + ")");
              Helper.DebugLog("> StrategyProcessForegroundChange: Restored and adjusted old foreground process " + procInfo.ProcessName + " (" + prevPid.ToString() + ")");
            }
          }
          catch (Exception ex)
          {
            Log.Warning(LogModule.RTO, "DecisionProcessForegroundChange restore process exception: " + ex.Message);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Warning(LogModule.RTO, "DecisionProcessForegroundChange restore exception: " + ex.Message);
      }
      try
      {
        // Recorded before boosting, even if no process of the new tree can be boosted.
        this.KnowledgeBase.CurrentForegroundPid = param.CurrentForegroundPid;
        foreach (int foregroundPid in this.KnowledgeBase.GetPidAndChildren(param.CurrentForegroundPid))
        {
          try
          {
            Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker.ProcInfo procInfo = this.KnowledgeBase.GetProcInfo(foregroundPid);
            // Unlike the restore phase, AlwaysBoost processes are boosted here; only
            // AlwaysThrottle processes are kept out.
            if (procInfo != null && !procInfo.HasFlag(Flags.Exclude) && !procInfo.HasFlag(Flags.AlwaysThrottle))
            {
              this.ProcessPriorityOptimization.Execute(procInfo, (object) PriorityClass.AboveNormal);
              this.IoPriorityOptimization.Execute(procInfo, (object) ProcessIoPriority.Normal);
              Log.Spam(LogModule.RTO, "> StrategyProcessForegroundChange: Boosting new foreground process " + procInfo.ProcessName + " (" + foregroundPid.ToString() + ")");
              Helper.DebugLog("> StrategyProcessForegroundChange: Boosting new foreground process " + procInfo.ProcessName + " (" + foregroundPid.ToString() + ")");
              // Counted for each boosted process, so one foreground change can add several.
              this.KnowledgeBase.GetOptInfo().OptCount++;
            }
          }
          catch (Exception ex)
          {
            Log.Warning(LogModule.RTO, "DecisionProcessForegroundChange boost process exception: " + ex.Message);
          }
        }
        // True once the loop finishes, even if every process was skipped or failed individually;
        // false only when setting the pid or listing the tree throws.
        return true;
      }
      catch (Exception ex)
      {
        Log.Warning(LogModule.RTO, "DecisionProcessForegroundChange boost exception: " + ex.Message);
      }
      return false;
    }
  }
}
