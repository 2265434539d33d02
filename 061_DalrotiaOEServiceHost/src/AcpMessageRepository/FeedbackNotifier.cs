/*
 * Schedules a feedback prompt for the launcher. On construction it reads the ShowFeedbackDate
 * shared setting and arms a one-shot timer for the time still left. When the timer fires, it
 * either re-arms for one hour while the user's profile asks for a confirmation dialog, or
 * dispatches a POST /feedbacks notification carrying the feedback link. FeedbackRepository reads
 * and writes the same setting and reaches this class through IFeedbackNotifier.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;

using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;

using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    /// <summary>
    /// Attributes of the feedbacks resource; the DataMember names set the JSON keys url, show and
    /// show_again.
    /// </summary>
    [DataContract]
	public class FeedbackData
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }
        [DataMember(Name = "show")]
        public bool Show { get; set; }
        [DataMember(Name = "show_again")]
        public bool ShowAgain { get; set; }
    }

    [Export(typeof(IFeedbackNotifier))]
    public class FeedbackNotifier : IFeedbackNotifier
    {
        /// <summary>
        /// One timer is shared by the startup schedule, the hourly retry and StartTimer calls from
        /// FeedbackRepository.
        /// </summary>
        private readonly IOneShotTimer showFeedbackTimer;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IFeedbackLinkProvider feedbackLinkProvider;
        private readonly IRemoteResource<ProfileInfoData> usersRemoteResource;

        [ImportingConstructor]
        public FeedbackNotifier(IOneShotTimer showFeedbackTimer, IAcpMessageBroker acpMessageBroker, IFeedbackLinkProvider feedbackLinkProvider, IRemoteResource<ProfileInfoData> usersRemoteResource)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.feedbackLinkProvider = feedbackLinkProvider;
            this.usersRemoteResource = usersRemoteResource;

            this.showFeedbackTimer = showFeedbackTimer;
            // The handler is attached before Initialize, so a timer started there reaches this
            // class when it fires.
            this.showFeedbackTimer.Elapsed += OnShowFeedbackTimerElapsed;

            Initialize();
        }

        private void OnShowFeedbackTimerElapsed(object sender, EventArgs eventArgs)
        {
            // While the profile flags a confirmation dialog, the prompt is put off and checked
            // again every hour; the notification goes out only once the flag is absent or false.
            if(ShouldConfirmationDialogBeShown())
            {
                // start the timer
                StartTimer(TimeSpan.FromHours(1));
            }
            else
            {
                SendFeedbackNotification();
            }
        }

        private void SendFeedbackNotification()
        {
            Notification showFeedbackNotification = CreateShowFeedbackNotification();
            acpMessageBroker.DispatchNotification(showFeedbackNotification);
        }

        private Notification CreateShowFeedbackNotification()
        {
            // Only Url is set, so Show and ShowAgain are sent with their default false values; the
            // resource id is fixed at "1".
            return Notification.Create("POST", "/feedbacks",
                                       "launcher", new SingleResourceDocument<FeedbackData>()
                                       {
                                               Data = new Resource<FeedbackData>()
                                               {
                                                       Id = "1",
                                                       Type = "feedbacks",
                                                       Attributes = new FeedbackData()
                                                       {
                                                               Url = feedbackLinkProvider.GetFeedbackLink()
                                                       }
                                               }
                                       });
        }

        /// <summary>
        /// Also called by FeedbackRepository to reschedule after the user asks to be shown the
        /// prompt again.
        /// </summary>
        public void StartTimer(TimeSpan interval)
        {
            showFeedbackTimer.Start(interval);
        }

        public bool ShouldConfirmationDialogBeShown()
        {
            // Only the first profile in the collection is checked; a null document, null Data or
            // an empty collection counts as no dialog.
            CollectionResourceDocument<ProfileInfoData> userInfo = usersRemoteResource.GetAll();
            var resourceCollection = userInfo?.Data?.FirstOrDefault();
            if(resourceCollection == null)
            {
                return false;
            }

            // A missing Attributes or a null flag gives null, which is handled the same as false.
            bool? shouldConfirmationDialogBeShown = resourceCollection.Attributes?.ConfirmationDialog;

            if(shouldConfirmationDialogBeShown != true)
            {
                return false;
            }
            return shouldConfirmationDialogBeShown.HasValue;
        }

		private void Initialize ()
        {
            // The value is Unix time stored as text; FeedbackRepository writes the same key.
            string showFeedbackDate = OeSharedSettingsAccessor.Instance.Get("ShowFeedbackDate");
            if (string.IsNullOrEmpty(showFeedbackDate))
            {
                // On a first run the prompt is scheduled three days out, and that time is saved so
                // later starts resume the countdown instead of restarting it.
                OeSharedSettingsAccessor.Instance.Set("ShowFeedbackDate", DateTime.UtcNow.AddDays(3).ToUnixTime().ToString());
                showFeedbackTimer.Start(TimeSpan.FromDays(3));
            }
            else
            {
                var dateTime = Convert.ToDouble(showFeedbackDate).FromUnixTime();

                // A date in the DateTime.MaxValue year is the opt-out written by
                // FeedbackRepository, so no timer is started.
                if (dateTime.Year == DateTime.MaxValue.Year)
                {
                    return;
                }
                // A future date starts the timer for the time left, so a date 10 hours ahead gives
                // a 10-hour timer; a past date starts nothing here, and FeedbackRepository then
                // reports the prompt as due.
                if (dateTime > DateTime.UtcNow)
                {
                    StartTimer(dateTime.Subtract(DateTime.UtcNow));
                }
            }
        }
    }
}
