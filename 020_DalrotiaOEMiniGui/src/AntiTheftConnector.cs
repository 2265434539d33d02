/*
 * Routes clicks on the antitheft service to its dashboard page. It implements the connector
 * interface directly, without the shared base, and always allows clicks.
 */
using System.Threading;

namespace Dalrotia.OE.MiniGui
{
    public class AntiTheftConnector : IServiceConnector
    {
        public static string ServiceIdentifier
        {
            get { return "antitheft"; }
        }

        public void OnClick(object parameter)
        {
            OpenAntiTheftDashboardInBrowserAsync();
        }

        public bool IsClickable(object parameter)
        {
            return true;
        }

        public bool OpenMainGui()
        {
            // Reports success without starting any process.
            return true;
        }

        private static void OpenAntiTheftDashboardInBrowserAsync()
        {
            // Runs on a pool thread, so OnClick returns before the dashboard call finishes; the
            // three trailing arguments are null.
            ThreadPool.QueueUserWorkItem(
                o =>
                    DashboardAccessor.Instance.OpenDashboard(
                        "dashboard",
                        AntiTheftConnector.ServiceIdentifier,
                        null,
                        null,
                        null));
        }
    }
}
