/*
 * Handles the OnWatch maintenance triggers by forwarding them to an IOnWatchService resolved from
 * the Unity container. Each trigger logs an error and returns without action when no such service
 * is registered.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Maintenance.Tasks
{
    public class OnWatchTask
    {
        public static void HourlyTrigger(IUnityContainer container)
        {
            int sessionId = GlobalFunctions.DetectCurrentUserSessionId();
            if (!container.IsRegistered<IOnWatchService>())
            {
                Log.Error(LogModule.Speedup, "OnWatch service is not registered");
                return;
            }

            Log.Info(LogModule.Speedup, string.Format("Performing OnWatch maintenance for session {0}", sessionId), false);
            // Maintenance runs for the detected session regardless of logon state. The
            // notification below is shown only when some user is logged on, and the service is
            // resolved a second time for it.
            container.Resolve<IOnWatchService>().PerformMaintenance(sessionId);
            if (Utils.IsAnyUserLoggedOn())
            {
                Log.Info(LogModule.Speedup, string.Format("Showing OnWatch notification in session {0}", sessionId), false);
                container.Resolve<IOnWatchService>().ShowNotification(sessionId);
            }
        }

        public static void LogonTrigger(IUnityContainer container)
        {
            if (!container.IsRegistered<IOnWatchService>())
            {
                Log.Error(LogModule.Speedup, "OnWatch service is not registered");
                return;
            }

            // The logon trigger only resets the notification and performs no maintenance.
            Log.Info(LogModule.Speedup, "Resetting OnWatch notification", false);
            IOnWatchService onWatchService = container.Resolve<IOnWatchService>();
            onWatchService.ResetNotification();
        }
    }
}
