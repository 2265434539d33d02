/*
 * Reports the end of a product deployment to the backend by changing the app instance record that
 * matches the product. TrackDeployEndedAsync looks the instance up by the prototype's service id.
 * Depending on how the deployment ended, it then marks the instance active, deletes it, or leaves
 * it as it is. The shorter overload forwards with a null error, and the start of a deployment
 * sends nothing.
 */
using System;
using System.Threading.Tasks;

using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Connect.Installer.REST;
using Dalrotia.Connect.Installer.REST.Models;
using Dalrotia.Connect.Installer.Extensions;

namespace Dalrotia.Connect.Installer.Deployment
{
    public class BackendDeploymentTracker : IDeploymentTracker
    {
        private readonly IBackendApi backendApi;

        public BackendDeploymentTracker(IBackendApi backendApi)
        {
            this.backendApi = backendApi;
        }

        /// <inheritdoc />
        public async Task TrackDeployEndedAsync(
            AppPrototype appPrototype,
            ProductDeploymentState currentState,
            bool sendAsync,
            int progress,
            ErrorInfo errorInfo,
            bool wasInstalled)
        {
            Logger.Instance.Debug(string.Format(
                "TrackDeployEndedAsync : prototype = {0}, currentState = {1} , progress = {2} , wasInstalled = {3}",
                appPrototype, currentState, progress, wasInstalled));

            // The end type depends on both the final state and wasInstalled. The backend calls
            // below use only it and the prototype, so progress and sendAsync never reach a
            // request.
            DeployEndType deployEnd = currentState.GetDeployEndType(wasInstalled);
            // The service id is the enum member's name in lower case, so AppPrototype.Vpn is
            // looked up as "vpn". The lookup runs before the switch, so it is made even when a
            // cancelled deployment changes nothing.
            Resource<AppInstance> appInstance =
                await backendApi.GetAppInstanceByServiceIdAsync(appPrototype.ToString("G").ToLowerInvariant());

            switch (deployEnd)
            {
                case DeployEndType.Success:
                case DeployEndType.Skipped:
                    await SetActiveAsync(appInstance);
                    break;
                case DeployEndType.Error:
                    // A failed deployment removes the backend record instead of leaving it behind.
                    await DeleteAsync(appInstance);
                    break;
                case DeployEndType.Cancelled:
                    break;
                default:
                    // Guards against DeployEndType members that have no branch here.
                    throw new Exception(string.Format("Unknown {0} : {1}", "DeployEndType", deployEnd));
            }
        }

        private async Task DeleteAsync(Resource<AppInstance> appInstance)
        {
            await backendApi.DeleteAsync("/v2/app-instances", appInstance.Id);
        }

        private async Task SetActiveAsync(Resource<AppInstance> appInstance)
        {
            // The new resource carries only the id and the new state, so the update sends none of
            // the other attributes that the lookup returned.
            Resource<AppInstance> updatedAppInstance = new Resource<AppInstance>
            {
                Id = appInstance.Id,
                Attributes = new AppInstance {State = "active"}
            };

            await UpdateAsync(updatedAppInstance);
        }

        private async Task UpdateAsync(Resource<AppInstance> appInstance)
        {
            await backendApi.UpdateAsync(new SingleResourceDocument<AppInstance>
            {
                Data = appInstance
            }, "/v2/app-instances");
        }

        /// <inheritdoc />
        public async Task TrackDeployEndedAsync(
            AppPrototype appPrototype,
            ProductDeploymentState currentState,
            bool sendAsync,
            int progress,
            bool wasInstalled)
        {
            await TrackDeployEndedAsync(appPrototype, currentState, sendAsync, progress ,null, wasInstalled);
        }

        /// <inheritdoc />
        public Task TrackDeployStartedAsync(AppPrototype appPrototype)
        {
           // The start is not reported, and the task is already complete, so callers can await it
           // at no cost.
           return Task.CompletedTask;
        }
    }
}
