/*
 * Sets a process's I/O priority as one optimization step run through OptimizationBase, which
 * checks enablement and parameter type, times the call and records successes. Execute delegates to
 * ProcInfo.SetIoPriority and writes a spam line only when that call reports success. Any exception
 * becomes a warning and a false result, and unlike the priority and affinity steps, the process is
 * not marked Exclude.
 */
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;

using System;

using LogRT = Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization
{
    public class IoPriorityOptimization : OptimizationBase<ProcessIoPriority>
    {
        /// <summary>
        /// Sets IO priority of the process.
        /// </summary>
        /// <param name="procInfo">The process.</param>
        /// <param name="newPriority">The new io priority.</param>
        /// <returns>True if the optimization was successful.</returns>
        protected override bool Execute(ProcInfo procInfo, ProcessIoPriority newPriority)
        {
            // A false return from SetIoPriority and an exception both end in false, but only the
            // exception leaves a log entry.
            try
            {
                bool worked = procInfo.SetIoPriority(newPriority);

                if (worked)
                    LogRT.Log.Spam(LogRT.LogModule.Optimization, "IoPriorityOptimization.Execute: Changed " + procInfo.ProcessName + " (" + procInfo.ProcessId + ") to " + newPriority);

                return worked;
            }
            catch (Exception e)
            {
                LogRT.Log.Warning(LogRT.LogModule.Optimization, "IoPriorityOptimization.Execute exception: " + e.Message + " | pid: " + procInfo.ProcessId + " | name: " + procInfo.ProcessName + " | prio: " + newPriority);
            }

            return false;
        }
    }
}
