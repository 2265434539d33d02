using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization;
using Dalrotia.Optimizer.Common.Tools;
using System;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies
{
    /// <summary>
    /// Reacts to a change in a process's registry flags by first restoring its defaults, then
    /// applying the priority and affinity policy that the new flags select.
    /// </summary>
    class StrategyProcessRegistryFlagsChange : StrategyBase<ProcessRegistryFlagsChangeTrigger>
    {
        /// <summary>
        /// Executes Strategy for this trigger.
        /// </summary>
        /// <param name="param">Trigger object that encapsulates the information as to why the strategy is being executed.</param>
        /// <returns>True if the strategy resulted in an optimization.</returns>
        protected override bool Execute(ProcessRegistryFlagsChangeTrigger param)
        {
            // A trigger without a process means there is nothing to re-evaluate, so no
            // optimization is counted.
            ProcInfo procInfo = param.ProcInfo;

            if (procInfo is null)
                return false;

            try
            {
                // Reset to default because timer session will not pick this up if process is excluded.
                ProcessPriorityOptimization.Execute(procInfo, procInfo.ProcessPriorityDefault);
                // The defaults are applied before the Exclude check so that an excluded process is
                // still left at its default priority, I/O priority and affinity.
                IoPriorityOptimization.Execute(procInfo, procInfo.ProcessIoPriorityDefault);
                ProcessorAffinityOptimization.Execute(procInfo, procInfo.ProcessorAffinityDefault);

                if (procInfo.HasFlag(Flags.Exclude))
                    return false;

                // AlwaysBoost applies everywhere, while BoostNoThrottle only boosts when the
                // process is the current foreground process; otherwise it falls through to the
                // normal ongoing rules.
                if (procInfo.HasFlag(Flags.AlwaysBoost) || (procInfo.HasFlag(Flags.BoostNoThrottle) && procInfo.ProcessId == KnowledgeBase.GetSysInfo().ForegroundProcessCurrent))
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
                else
                {
                    // Do optimization outside of Windows decay time to make sure we "win".
                    StrategyHelper.ApplyOngoingProcessPriorityOptimization(procInfo);
                    StrategyHelper.ApplyOngoingProcessorAffinityOptimization(procInfo);
                    StrategyHelper.ApplyOngoingIoPriorityOptimization(procInfo);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so execution still reaches the counter below and
                // returns true.
                Log.Warning(LogModule.Optimization, "StrategyProcessRegistryFlagsChange.Execute exception: " + e.Message);
            }

            // This counter is incremented whenever the process passes the Exclude check, even if
            // an optimization threw.
            KnowledgeBase.GetOptInfo().OptCount++;

            return true;
        }
    }
}
