/*
 * Records the start and end of a product deployment as tasks; the two end overloads differ only in
 * whether an ErrorInfo is passed, and both take the last state, progress, whether the app was
 * installed, and a sendAsync flag.
 */
using System.Threading.Tasks;

namespace Dalrotia.Connect.Installer.Deployment
{
    public interface IDeploymentTracker
    {
        Task TrackDeployStartedAsync(AppPrototype appPrototype);

        Task TrackDeployEndedAsync(AppPrototype appPrototype, ProductDeploymentState currentState, bool sendAsync, int progress,
            ErrorInfo errorInfo, bool wasInstalled);

        Task TrackDeployEndedAsync(AppPrototype appPrototype, ProductDeploymentState currentState, bool sendAsync, int progress,
            bool wasInstalled);
    }
}
