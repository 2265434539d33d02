/*
 * Maps a ServiceModel.Status to a snake_case state string. Several statuses collapse to inactive,
 * and Idle maps to active, so the mapping cannot be reversed.
 */
namespace Dalrotia.OE.WinCore.Interface.Utility
{
    public static class ServiceStateProvider
    {
        public static string GetState(ServiceModel.Status state)
        {
            switch (state)
            {
                case ServiceModel.Status.RestartRequired:
                    return "restart_required";
                // Idle is reported as active, not as idle.
                case ServiceModel.Status.Idle:
                    return "active";
                case ServiceModel.Status.Warning:
                    return "warning";
                // Unknown, the error and canceled statuses, and NotInstalled all report inactive,
                // so a reader of the string cannot tell them apart.
                case ServiceModel.Status.Unknown:
                case ServiceModel.Status.DownloadError:
                case ServiceModel.Status.NotInstalled:
                case ServiceModel.Status.InstallationError:
                case ServiceModel.Status.DownloadCanceled:
                    return "inactive";
                case ServiceModel.Status.DownloadPending:
                    return "download_pending";
                case ServiceModel.Status.InstallationPending:
                    return "installation_pending";
                case ServiceModel.Status.Installing:
                    return "installing";
                case ServiceModel.Status.Downloading:
                    return "downloading";
                case ServiceModel.Status.SideLoaded:
                    return "side_loaded";
                case ServiceModel.Status.Updating:
                    return "updating";
                // Any status not listed above, including a value cast from an undefined number,
                // falls back to inactive.
                default:
                    return "inactive";
            }
        }
    }
}
