/*
 * Contract for recording when an app prototype's deployment starts and when it ends, with the end
 * state, progress and send mode.
 */
namespace Dalrotia.Connect.Installer
{
    public interface IAppDeploymentTracker
    {
        void TrackDeployStarted(AppPrototype appPrototype);
        /// <summary>
        /// This overload also carries the ErrorInfo for the ended deployment.
        /// </summary>
        void TrackDeployEnded(AppPrototype appPrototype, AppDeploymentState currentState, bool sendAsync, int progress, ErrorInfo errorInfo);
        void TrackDeployEnded(AppPrototype appPrototype, AppDeploymentState currentState, bool sendAsync, int progress);
    }
}
