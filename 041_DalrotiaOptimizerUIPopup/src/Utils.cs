/*
 * Popup helpers: one asks the Windows shell whether the user is in a state that blocks
 * notifications, and the other brings up the main UI, reusing a running instance when it can.
 */
namespace Dalrotia.Optimizer.UI.Popup
{
    using System;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Common.Native;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Core.Services.Interface;
    using Dalrotia.Optimizer.UI.Common;

    public class Utils
    {
        public static bool IsFullScreenAppRunning()
        {
            try
            {
                ShQuery.QUERY_USER_NOTIFICATION_STATE queryUserNotificationState;
                var result = ShQuery.SHQueryUserNotificationState(out queryUserNotificationState);

                // Result 0 is S_OK; any state other than not present or accepting notifications
                // counts as true, while failures and exceptions fall through to false.
                if (result == 0)
                {
                    return !(queryUserNotificationState == ShQuery.QUERY_USER_NOTIFICATION_STATE.QUNS_NOT_PRESENT ||
                             queryUserNotificationState == ShQuery.QUERY_USER_NOTIFICATION_STATE.QUNS_ACCEPTS_NOTIFICATIONS);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Unknown, "Unable to check if a full screen application is running: " + e.Message);
            }

            return false;
        }

        public static void ShowMainUi(AppStartPage appStartPage = AppStartPage.MainPage)
        {
            try
            {
                // The executable is launched only when no running instance takes the switch, with
                // the page name as a switch, e.g. MainPage gives "-MainPage"; failures are logged
                // as warnings.
                if (!Utilities.SwitchToRunningInstance(appStartPage, false))
                {
                    ProcessLauncher.StartFromAssemblyLocation(
                        "Dalrotia.Optimizer.UI.Application.exe",
                        "-" + appStartPage);
                }
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.Unknown, "Unable to show main UI: " + e.Message);
            }
        }
    }
}
