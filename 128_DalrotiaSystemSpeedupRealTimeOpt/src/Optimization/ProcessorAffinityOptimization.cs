/*
 * Restricts which processors a process may run on: OptimizationBase passes the IntPtr affinity
 * mask through to ProcInfo.SetProcessorAffinity. A success is logged at spam level and returned as
 * true. A false result from the setter is returned as it is. An exception is logged as a warning
 * with the mask, marks the process Exclude and returns false.
 */
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;

using System;

using LogRT = Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization
{
    public class ProcessorAffinityOptimization : OptimizationBase<IntPtr>
    {
        /// <summary>
        /// Sets the processor affinity.
        /// </summary>
        /// <param name="procInfo">The process.</param>
        /// <param name="newAffinity">The new affinity.</param>
        /// <returns>True if the optimization was successful, false if exception occured.</returns>
        protected override bool Execute(ProcInfo procInfo, IntPtr newAffinity)
        {
            try
            {
                bool worked = procInfo.SetProcessorAffinity(newAffinity);

                if (worked)
                    LogRT.Log.Spam(LogRT.LogModule.Optimization, "ProcessorAffinityOptimization.Execute: Changed " + procInfo.ProcessName + " (" + procInfo.ProcessId + ") to " + newAffinity);

                return worked;
            }
            catch (Exception e)
            {
                LogRT.Log.Warning(LogRT.LogModule.Optimization, "ProcessorAffinityOptimization.Execute exception: " + e.Message + " | pid: " + procInfo.ProcessId + " | name: " + procInfo.ProcessName + " | affinity: " + newAffinity);
                // Exclude makes StrategyProcessStart skip this process, while
                // StrategyProcessRegistryFlagsChange still resets its defaults before it stops.
                procInfo.AddFlag(Flags.Exclude);
            }

            return false;
        }
    }
}
