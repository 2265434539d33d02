/*
 * Turns deployment starts and ends into analytics events through IEventTracker. Each event carries
 * the app prototype's name in lower case. The end event also carries an outcome type derived from
 * the final state; for cancelled outcomes it adds the last state and progress, and it adds the
 * error reason and code when they are present.
 */
using System.Collections.Generic;
using Dalrotia.Mixpanel;

namespace Dalrotia.Connect.Installer
{
    public class AppDeploymentTracker : IAppDeploymentTracker
    {
        private readonly IEventTracker tracker;
        private readonly string TypeCancelled = "Cancelled";
        private readonly string TypeSuccess = "Success";
        private readonly string TypeError = "Error";
        private readonly string TypeSkipped = "Skipped";

        public AppDeploymentTracker(IEventTracker tracker)
        {
            this.tracker = tracker;
        }

        public void TrackDeployStarted(AppPrototype appPrototype)
        {
            // The "G" format yields the enum member's name, which is lower-cased here; the start
            // event is always sent asynchronously.
            tracker.TrackEventAsync("Connect App Deploy Start", new Dictionary<string, object> { { "App", appPrototype.ToString("G").ToLowerInvariant() } });
        }

        public void TrackDeployEnded(AppPrototype appPrototype, AppDeploymentState currentState, bool sendAsync, int progress, ErrorInfo errorInfo)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>
                                                    {
                                                        { "App", appPrototype.ToString("G").ToLowerInvariant() }
                                                    };

            var endType = GetDeployEndType(currentState);
            properties.Add("Type", endType);

            // Only cancelled outcomes record Last State and Progress, which show how far the
            // deployment got before it ended.
            if (endType == TypeCancelled)
            {
                properties.Add("Last State", currentState);
                properties.Add("Progress", progress);
            }

            if (errorInfo != null)
            {
                // An empty message and a zero code both count as absent, so an ErrorInfo holding
                // only a message adds just Error Reason.
                if (!string.IsNullOrEmpty(errorInfo.Message))
                {
                    properties.Add("Error Reason", errorInfo.Message);
                }
                if (errorInfo.Code != 0)
                {
                    properties.Add("Error Code", errorInfo.Code);
                }
            }
            
            // AppDeployment passes false, so its end events go through TrackEventSync.
            if (sendAsync)
            {
                tracker.TrackEventAsync("Connect App Deploy End", properties);
            }
            else
            {
                tracker.TrackEventSync("Connect App Deploy End", properties);
            }
        }

        public void TrackDeployEnded(AppPrototype appPrototype, AppDeploymentState currentState, bool sendAsync, int progress)
        {
            TrackDeployEnded(appPrototype, currentState, sendAsync, progress, null);
        }

        private string GetDeployEndType(AppDeploymentState currentState)
        {
            switch (currentState)
            {
                case AppDeploymentState.Finished:
                    return TypeSuccess;
                case AppDeploymentState.DownloadFailed:
                case AppDeploymentState.InstallationFailed:
                    return TypeError;
                case AppDeploymentState.Skipped:
                    return TypeSkipped;
                default:
                    // Any other state counts as Cancelled, for example Canceled, or NotStarted
                    // after the installer reports a cancel.
                    return TypeCancelled;
            }
        }
    }
}
