/*
 * Sets a process's priority class as one optimization step wrapped by OptimizationBase, which adds
 * the enablement and type checks, timing and activity logging. The result comes from
 * ProcInfo.SetPriorityClass, and a false result is passed back without side effects. An exception
 * is logged as a warning with the pid, name and requested class, and it also changes the process's
 * flags.
 */
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;

using System;

using LogRT = Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization
{
    public class ProcessPriorityOptimization : OptimizationBase<PriorityClass>
    {
        /// <summary>
        /// Sets the process priority.
        /// </summary>
        /// <param name="procInfo">The process.</param>
        /// <param name="newPriority">The new priority.</param>
        /// <returns>True if the optimization was successful.</returns>
        protected override bool Execute(ProcInfo procInfo, PriorityClass newPriority)
        {
            try
            {
                bool worked = procInfo.SetPriorityClass(newPriority);

                if (worked)
                    LogRT.Log.Spam(LogRT.LogModule.Optimization, "ProcessPriorityOptimization.Execute: Changed " + procInfo.ProcessName + " (" + procInfo.ProcessId + ") to " + newPriority);

                return worked;
            }
            catch (Exception e)
            {
                LogRT.Log.Warning(LogRT.LogModule.Optimization, "ProcessPriorityOptimization.Execute exception: " + e.Message + " | pid: " + procInfo.ProcessId + " | name: " + procInfo.ProcessName + " | prio: " + newPriority);
                // Marks the process Exclude after any exception, so StrategyProcessStart returns
                // early for it and StrategyProcessRegistryFlagsChange stops after resetting its
                // defaults.
                procInfo.AddFlag(Flags.Exclude);
            }

            return false;
        }
    }
}
