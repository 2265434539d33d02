/*
 * Recomputes a processor affinity mask from total CPU usage and applies it to every running,
 * non-excluded process whenever it differs from the mask stored in OptInfo.AffinityOpt. On
 * processors without turbo support it does nothing and returns false.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using System;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies
{
  internal class StrategyProcessorAffinityChange : StrategyBase<ProcessorAffinityChangeTrigger>
  {
    protected override bool Execute(ProcessorAffinityChangeTrigger param)
    {
      if (Constants.ProcessorSupportsTurbo)
      {
        OptInfo optInfo = this.KnowledgeBase.GetOptInfo();
        IntPtr? previousAffinity = optInfo.AffinityOpt;
        // The usage is fed in before GetAffinity so the mask reflects this sample.
        Processors.UpdateCpuUsage(param.CurrentCpuUsageTotal);
        IntPtr affinity = Processors.GetAffinity();
        // On the first run AffinityOpt is null, so the mask is always applied once.
        if (previousAffinity.HasValue && affinity == previousAffinity.Value)
          return false;
        optInfo.AffinityOpt = new IntPtr?(affinity);
        foreach (int pid in this.KnowledgeBase.GetRunningPids())
        {
          ProcInfo procInfo = this.KnowledgeBase.GetProcInfo(pid);
          // Unlike the priority strategies, this does not check the foreground tree or boost
          // flags.
          if (procInfo != null && !procInfo.HasFlag(Flags.Exclude))
            this.ProcessorAffinityOptimization.Execute(procInfo, (object) affinity);
        }
        Log.Spam(LogModule.RTO, string.Format("StrategyProcessorAffinityChange: Affinity changed {0} to {1}", (object) previousAffinity, (object) affinity));
        this.KnowledgeBase.GetOptInfo().OptCount++;
        return true;
      }
      return false;
    }
  }
}
