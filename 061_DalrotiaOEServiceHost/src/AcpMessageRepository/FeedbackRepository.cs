/*
 * Serves the launcher's /feedbacks resource and registers itself with the global resource provider
 * on construction. A read returns a single resource whose Show flag says whether the prompt is
 * due. A create records the user's answer to the prompt in the ShowFeedbackDate shared setting
 * that FeedbackNotifier also reads. A show-again answer also restarts the notifier's timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;

using Dalrotia.OE.WinCore.AcpMessageProvider;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<FeedbackData>))]
    public class FeedbackRepository : BaseResourceRepository<FeedbackData>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IFeedbackNotifier feedbackNotifier;
        private readonly IFeedbackLinkProvider feedbackLinkProvider;

        [ImportingConstructor]
        public FeedbackRepository(IGlobalResourceProvider globalResourceProvider, IFeedbackNotifier feedbackNotifier,
                                  IFeedbackLinkProvider feedbackLinkProvider)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.feedbackNotifier = feedbackNotifier;
            this.feedbackLinkProvider = feedbackLinkProvider;

            RegisterResourceRepository();
        }

        /// <summary>
        /// With ShowAgain, the prompt moves three days ahead and the timer is re-armed; otherwise
        /// DateTime.MaxValue is stored, which FeedbackNotifier.Initialize treats as never. The
        /// returned resource always has Show false and an empty Url.
        /// </summary>
        public override Resource<FeedbackData> Create(Resource<FeedbackData> feedbackData)
        {
            string showFeedbackDate;
            if(feedbackData.Attributes.ShowAgain)
            {
                // set the feedbackdata == current date + 3 days
                showFeedbackDate = DateTime.UtcNow.AddDays(3).ToUnixTime().ToString();
                feedbackNotifier.StartTimer(TimeSpan.FromDays(3));
            }
            else
            {
                showFeedbackDate = DateTime.MaxValue.ToUnixTime().ToString();
            }

            OeSharedSettingsAccessor.Instance.Set("ShowFeedbackDate", showFeedbackDate);
            return GetFeedbackResource(false);
        }

        /// <summary>
        /// The filter is ignored, and the list holds exactly one resource.
        /// </summary>
        public override List<Resource<FeedbackData>> ReadAll(string filter)
        {
            return new List<Resource<FeedbackData>>()
                   { GetFeedbackResource(ShouldFeedbackShown()) };
        }

        /// <summary>
        /// The feedback link is fetched only when show is true; otherwise Url is an empty string.
        /// </summary>
        private Resource<FeedbackData> GetFeedbackResource(bool show)
        {
            return new Resource<FeedbackData>()
            {
                Id = "1",
                Type = "feedbacks",
                Attributes = new FeedbackData()
                {
                    Show = show,
                    Url = show ? feedbackLinkProvider.GetFeedbackLink() : string.Empty
                }
            };
        }

        private bool ShouldFeedbackShown()
        {
            // A pending confirmation dialog hides the prompt whatever the stored date is.
            if (feedbackNotifier.ShouldConfirmationDialogBeShown())
            {
                return false;
            }

            string showFeedbackDate = OeSharedSettingsAccessor.Instance.Get("ShowFeedbackDate");
            // With no stored date, the prompt is not reported as due.
            if(String.IsNullOrEmpty(showFeedbackDate))
            {
                return false;
            }

            // The prompt is due once the stored time has passed, so the MaxValue opt-out never
            // becomes due.
            return Convert.ToDouble(showFeedbackDate).FromUnixTime() <= DateTime.UtcNow;
        }

        private void RegisterResourceRepository()
        {
            // Sends requests for host launcher and path /feedbacks to this repository, the same
            // location the notifier posts to.
            globalResourceProvider.RegisterResourceRepository(this, new ResourceLocation
                                                              {
                                                                      Host = "launcher",
                                                                      Path = "/feedbacks"
                                                              });
        }
    }
}
