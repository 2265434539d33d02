/*
 * Translates a Status value, imported through the static ServiceModel using, into a lowercase
 * state label; any value without its own case, including unnamed enum values, falls back to
 * "inactive".
 */
using static Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public static class ServiceStateProvider
    {
        public static string GetState(Status state)
        {
            switch (state)
            {
                case Status.RestartNeeded:
                    return "restart_required";
                case Status.Applied:
                    return "active";
                case Status.Warning:
                    return "warning";
                // These five statuses share the "inactive" label, so the returned string alone
                // cannot tell them apart from each other or from the default case.
                case Status.Unknown:
                case Status.Disabled:
                case Status.Corruption:
                case Status.Corrupted:
                case Status.Missing:
                    return "inactive";
                case Status.Pending:
                    return "pending";
                case Status.Installing:
                    return "installing";
                case Status.Downloading:
                    return "downloading";
                case Status.SideLoaded:
                    return "side_loaded";
                default:
                    return "inactive";
            }
        }
    }
}
