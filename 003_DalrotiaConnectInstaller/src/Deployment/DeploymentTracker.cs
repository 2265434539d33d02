/*
 * Turns deployment start and end into analytics events through IEventTracker. The end event
 * carries the lowercased prototype name, an outcome type, the last state and progress. The outcome
 * type comes from the final state and whether the app was installed. The event also carries error
 * details when they are present. Both methods return an already completed task. Start events, and
 * end events with sendAsync set, go out through the async call without being awaited. When
 * sendAsync is false, the end event goes through TrackEventSync instead.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dalrotia.Mixpanel;

using Dalrotia.Connect.Installer.Extensions;

namespace Dalrotia.Connect.Installer.Deployment
{
    /// <summary>
    /// An empty Message or a zero Code counts as absent and is left out of the end event.
    /// </summary>
    public class ErrorInfo
    {
        public string Message { get; set; }
        public int Code { get; set; }
    }

    public class DeploymentTracker : IDeploymentTracker
    {
        private readonly IEventTracker tracker;
        private readonly string TypeCancelled = "Cancelled";
        private readonly string TypeSuccess = "Success";
        private readonly string TypeError = "Error";
        private readonly string TypeSkipped = "Skipped";

        public DeploymentTracker(IEventTracker tracker)
        {
            this.tracker = tracker;
        }

        public Task TrackDeployStartedAsync(AppPrototype appPrototype)
        {
            // The "G" format gives the enum member name, or its number if the value is not a
            // defined member.
            tracker.TrackEventAsync("Connect App Deploy Start", new Dictionary<string, object> { { "App", appPrototype.ToString("G").ToLowerInvariant() } });
            return Task.CompletedTask;
        }

        public Task TrackDeployEndedAsync(AppPrototype appPrototype, ProductDeploymentState currentState, bool sendAsync, int progress, ErrorInfo errorInfo, bool wasInstalled)
        {
            var args = new Dictionary<string, object>
            {
                { "App", appPrototype.ToString("G").ToLowerInvariant() },
                { "Type", GetDeployEndType(currentState, wasInstalled) },
                { "Last State", currentState },
                { "Progress", progress }
            };

            // For example, an empty message with code 5 adds only "Error Code", and null error
            // info adds neither key.
            if (errorInfo != null)
            {
                if (!string.IsNullOrEmpty(errorInfo.Message))
                {
                    args.Add("Error Reason", errorInfo.Message);
                }
                if (errorInfo.Code != 0)
                {
                    args.Add("Error Code", errorInfo.Code);
                }
            }

            if (sendAsync)
            {
                tracker.TrackEventAsync("Connect App Deploy End", args);
            }
            else
            {
                tracker.TrackEventSync("Connect App Deploy End", args);
            }

            return Task.CompletedTask;
        }

        public Task TrackDeployEndedAsync(AppPrototype appPrototype, ProductDeploymentState currentState, bool sendAsync, int progress, bool wasInstalled)
        {
            return TrackDeployEndedAsync(appPrototype, currentState, sendAsync, progress, null, wasInstalled);
        }

        private string GetDeployEndType(ProductDeploymentState currentState, bool wasInstalled)
        {
            // Any end type not listed below is reported as Error.
            var endType = currentState.GetDeployEndType(wasInstalled);
            switch (endType)
            {
                case DeployEndType.Error:
                    return TypeError;
                case DeployEndType.Success:
                    return TypeSuccess;
                case DeployEndType.Cancelled:
                    return TypeCancelled;
                case DeployEndType.Skipped:
                    return TypeSkipped;
                default:
                    return TypeError;
            }
        }
    }
}
