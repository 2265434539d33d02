/*
 * Adds 60 to the registered cleaner scores' seconds-since-last-scan on every call, resolving them
 * from the Unity container; if none are registered, it logs an error and returns.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Maintenance.Tasks
{
    public static class UpdateSecondsSinceLastScanTask
    {
        public static void MinutelyTrigger(IUnityContainer container)
        {
            if (!container.IsRegistered<ICleanerScores>())
            {
                Log.Error(LogModule.Common, "Cleaner scores are not registered");
                return;
            }

            Log.Info(LogModule.Common, "Updating seconds since last scan", false);
            container.Resolve<ICleanerScores>().UpdateSecondsSinceLastScan(60);
        }
    }
}
