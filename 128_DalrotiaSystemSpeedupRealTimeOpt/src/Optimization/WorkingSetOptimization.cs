using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;

using System;

using LogRT = Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization
{
    /// <summary>
    /// Trims a process's working set. The bool parameter exists only to satisfy the generic base
    /// and is ignored.
    /// </summary>
    public class WorkingSetOptimization : OptimizationBase<bool>
    {
        /// <summary>
        /// Trims the process Working Set
        /// </summary>
        /// <param name="procInfo">The process.</param>
        /// <param name="x">Unused param</param>
        /// <returns>Trim result</returns>
        protected override bool Execute(ProcInfo procInfo, bool x)
        {
            try
            {
                // Checks again that the process is running, since it may have exited between
                // selection and the trim.
                if (procInfo?.IsRunning == true)
                {
                    // Do a workingset trim to remove working set, and let the OS page it out to the disks if needed
                    procInfo.EmptyWorkingSet();

                    LogRT.Log.Spam(LogRT.LogModule.Optimization, "WorkingSetOptimization.Execute: Trimmed " + procInfo.ProcessName + " (" + procInfo.ProcessId + ")");
                    return true;
                }
            }
            catch (Exception e)
            {
                LogRT.Log.Warning(LogRT.LogModule.Optimization, "WorkingSetOptimization.Execute exception: " + e.Message + " | pid: " + procInfo.ProcessId + " | name: " + procInfo.ProcessName);
            }

            return false;
        }
    }
}
