/*
 * Reapplies the system-wide optimization that the knowledge base currently holds to one process,
 * so a process leaving special treatment falls back into the shared state. Each method reads
 * OptInfo fresh and does nothing when its option is null, meaning no optimization of that kind is
 * active.
 */
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies
{
  public class StrategyHelper
  {
    [Dependency]
    public IKnowledgeBase KnowledgeBase { get; set; }

    [Dependency]
    public ProcessPriorityOptimization ProcessPriorityOptimization { get; set; }

    [Dependency]
    public IoPriorityOptimization IoPriorityOptimization { get; set; }

    [Dependency]
    public ProcessorAffinityOptimization ProcessorAffinityOptimization { get; set; }

    /// <summary>
    /// Processes flagged BoostNoThrottle are skipped here and in the I/O variant, but not by the
    /// affinity variant.
    /// </summary>
    public void ApplyOngoingProcessPriorityOptimization(ProcInfo procInfo)
    {
      OptInfo optInfo = this.KnowledgeBase.GetOptInfo();
      bool boostNoThrottle = procInfo.HasFlag(Flags.BoostNoThrottle);
      if (!optInfo.PriorityOpt.HasValue || boostNoThrottle)
        return;
      this.ProcessPriorityOptimization.Execute(procInfo, (object) optInfo.PriorityOpt.Value);
    }

    /// <summary>
    /// There is no flag check here: a non-null AffinityOpt is applied to any process passed in.
    /// </summary>
    public void ApplyOngoingProcessorAffinityOptimization(ProcInfo procInfo)
    {
      OptInfo optInfo = this.KnowledgeBase.GetOptInfo();
      if (!optInfo.AffinityOpt.HasValue)
        return;
      this.ProcessorAffinityOptimization.Execute(procInfo, (object) optInfo.AffinityOpt.Value);
    }

    public void ApplyOngoingIoPriorityOptimization(ProcInfo procInfo)
    {
      OptInfo optInfo = this.KnowledgeBase.GetOptInfo();
      bool boostNoThrottle = procInfo.HasFlag(Flags.BoostNoThrottle);
      if (!optInfo.IoPriorityOpt.HasValue || boostNoThrottle)
        return;
      this.IoPriorityOptimization.Execute(procInfo, (object) optInfo.IoPriorityOpt.Value);
    }
  }
}
