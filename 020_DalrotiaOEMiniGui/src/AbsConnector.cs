/*
 * Routes clicks on the abs service to its dashboard page. Clicks are always allowed, and
 * OpenMainGui reports success without doing any work.
 */
using System.Threading;

namespace Dalrotia.OE.MiniGui
{
    public class AbsConnector : ServiceConnectorBase, IServiceConnector
    {
        public static string ServiceIdentifier
        {
            get { return "abs"; }
        }

        public void OnClick(object parameter)
        {
            this.OpenDashboardForAbsAsync();
        }

        public bool IsClickable(object parameter)
        {
            return true;
        }

        public bool OpenMainGui()
        {
            return true;
        }

        private void OpenDashboardForAbsAsync()
        {
            // The dashboard is opened on a pool thread, so the caller returns at once. The three
            // trailing arguments are passed as null.
            ThreadPool.QueueUserWorkItem(
                o =>
                    DashboardAccessor.Instance.OpenDashboard(
                        "dashboard",
                        AbsConnector.ServiceIdentifier,
                        null,
                        null,
                        null));
        }
    }
}
