/*
 * Decides whether to deploy a new component, and shows a final migration notification on a date
 * kept in shared settings. Start checks the notification date, sends a ping, and then evaluates
 * data from the provider. The verdict of the evaluator is always tracked, and when it is positive,
 * Migrate updates the experiment and queues a deploy request. The notification date is stored as
 * an invariant short-date string. When it is missing or unreadable it is set seven days ahead;
 * once it is reached, the notification is sent and the date moves thirty days ahead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    [Export(typeof(ISpotlightRolloutWorkflow))]
    public class SpotlightRolloutWorkflow : ISpotlightRolloutWorkflow
    {
        private readonly ISpotlightConditionsEvaluator spotlightConditionsEvaluator;
        private readonly ISpotlightEvaluationDataProvider spotlightEvaluationDataProvider;
        private readonly ISpotlightConditionsTracker spotlightConditionsTracker;
        private readonly ISynchronizedDeployRequestSender deployRequestSender;
        private readonly IExperimentHelper experimentHelper;
        private readonly IBackendDeviceUpdater backendDeviceUpdater;
        private readonly IPingSender pingSender;
        private readonly IAcpMessageBroker acpMessageBroker;

        [ImportingConstructor]
        public SpotlightRolloutWorkflow(ISpotlightConditionsEvaluator spotlightConditionsEvaluator, 
            ISpotlightEvaluationDataProvider spotlightEvaluationDataProvider, 
            ISpotlightConditionsTracker spotlightConditionsTracker,
            ISynchronizedDeployRequestSender deployRequestSender,
            IExperimentHelper experimentHelper, IBackendDeviceUpdater backendDeviceUpdater, IPingSender pingSender,
            IAcpMessageBroker acpMessageBroker)
        {
            this.spotlightConditionsEvaluator = spotlightConditionsEvaluator;
            this.spotlightEvaluationDataProvider = spotlightEvaluationDataProvider;
            this.spotlightConditionsTracker = spotlightConditionsTracker;
            this.deployRequestSender = deployRequestSender;
            this.experimentHelper = experimentHelper;
            this.backendDeviceUpdater = backendDeviceUpdater;
            this.pingSender = pingSender;
            this.acpMessageBroker = acpMessageBroker;
        }

        /// <summary>
        /// Any exception from the date check, the ping or data retrieval is logged and swallowed,
        /// so Start does not throw; if the date check throws, the ping and the evaluation are
        /// skipped.
        /// </summary>
        public void Start()
        {
            try
            {
                CheckFinalMigrationIpm();
                pingSender.SendAsync();
                EvaluationDataReceived(spotlightEvaluationDataProvider.GetEvaluationData());
            }
            catch (Exception e)
            {
                LoggerFacade.GetCurrentClassLogger().Error(e, "Spotlight deploment workflow failed. Getting evaluation data failed.");
            }
        }

        public void Migrate()
        {
            UpdateExperiment();
            // The synchronized sender queues the request and sends it only after every earlier
            // request has finished installing.
            deployRequestSender.SendDeployRequest("sptl1", "launcher");  
        }

        [ScheduledDailyAction]
        public void CheckFinalMigrationIpm()
        {
            DateTime date;
            // The "d" pattern in the invariant culture is MM/dd/yyyy, the same format
            // SetLastMigrationIpmToBeShownIn writes; an empty or differently formatted value fails
            // the parse and takes the seven-day branch.
            if (DateTime.TryParseExact(OeSharedSettings.SpotlightFinalMigrationIpmShowDate, "d", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) == false)
            {
                LoggerFacade.GetCurrentClassLogger().Debug("Final spotlight migration ipm show date is empty, scheduling in 7 days");
                SetLastMigrationIpmToBeShownIn(TimeSpan.FromDays(7));
                return;
            }
            LoggerFacade.GetCurrentClassLogger().Debug("Final spotlight migration ipm show date is {0}", date.Date);
            // Days are compared in UTC: a stored date later than today returns here, while a date
            // equal to today or earlier sends the notification now.
            if (date.Date > DateTime.UtcNow.Date)
                return;

            // The next date is written before sending, so a send that throws still leaves the
            // notification thirty days away.
            SetLastMigrationIpmToBeShownIn(TimeSpan.FromDays(30));
            SendFinalMigrationIpmNotification();
        }

        private static void SetLastMigrationIpmToBeShownIn(TimeSpan interval)
        {
            // Adds the interval to the current UTC time and keeps only the short date, so the time
            // of day is lost when the value is read back.
            var dateString = (DateTime.UtcNow + interval).ToString("d", CultureInfo.InvariantCulture);
            LoggerFacade.GetCurrentClassLogger().Debug("Set final spotlight migration ipm show date to {0}", dateString);
            OeSharedSettings.SpotlightFinalMigrationIpmShowDate = dateString;
        }

        private void EvaluationDataReceived(SpotlightEvaluationData evaluationData)
        {
            try
            {
                // Tracking runs before any migration and for both outcomes, so a negative verdict
                // is recorded too.
                var shallInstallSpotlight = this.spotlightConditionsEvaluator.ShouldInstallSpotlight(evaluationData);
				this.spotlightConditionsTracker.Track(evaluationData, shallInstallSpotlight);

                if (shallInstallSpotlight)
                    this.Migrate();

            }
            catch (Exception e)
            {
                LoggerFacade.GetCurrentClassLogger().Error(e, "Spotlight deployment workflow failed. Processing evaluation data failed.");
            }
        }

        /// <summary>
        /// Called only from Migrate, before the deploy request is queued.
        /// </summary>
        private void UpdateExperiment()
        {
            // set new local experiment id flag
            experimentHelper.HasNewLocalExperimentId = true;
            experimentHelper.UpdateExperiment("finalmigration", "alpha");
            // update backend experiment id
            backendDeviceUpdater.Update();
        }

        private void SendFinalMigrationIpmNotification()
        {
            // Builds a native full-screen message that expires thirty days after sending, the same
            // span as the interval until the next show date; its texts come from localized
            // resources keyed by the template parameter names.
            var resource = new Ipm
            {
                Type = Ipm.DisplayType.Native,
                Position = Ipm.DisplayPosition.FullScreen,
                CampaignId = "FinalSpotlightMigration",
                Category = "FinalSpotlightMigration",
                ExpirationDate = DateTime.UtcNow.AddDays(30).ToIso8601WithUtcTimeZone(),
                TemplateParameters = new Dictionary<string, string>
                {
                    {"title", ResourcesEvreBexServiceHost.FinalMigrationTitle},
                    {"subtitle", ResourcesEvreBexServiceHost.FinalMigrationSubtitle},
                    {"to_update_dalrotia_title", ResourcesEvreBexServiceHost.FinalMigrationToMigrateDalrotiaTitle},
                    {"to_update_dalrotia_line_1", ResourcesEvreBexServiceHost.FinalMigrationToMigrateDalrotiaLine1},
                    {"to_update_dalrotia_line_2", ResourcesEvreBexServiceHost.FinalMigrationToMigrateDalrotiaLine2},
                    {"to_update_dalrotia_line_3", ResourcesEvreBexServiceHost.FinalMigrationToMigrateDalrotiaLine3},
                    {"to_update_dalrotia_line_4", ResourcesEvreBexServiceHost.FinalMigrationToMigrateDalrotiaLine4},
                    {"got_it", ResourcesEvreBexServiceHost.FinalMigrationGotItButton},
                },
                TemplateUri = "spotlight_final_migration_notification.html",
            };

            var singleResourceDocument = new SingleResourceDocument<Ipm>
            {
                Data = new Resource<Ipm>
                {
                    Id = "FinalSpotlightMigration",
                    Attributes = resource
                }
            };
            // The resource is wrapped as a JSON API single resource document and dispatched as a
            // POST notification to /v2/ipms with the target "backend".
            var notification = Notification.Create<Ipm>("POST", "/v2/ipms", "backend", singleResourceDocument);
            acpMessageBroker.DispatchNotification(notification);
        }
    }
}
