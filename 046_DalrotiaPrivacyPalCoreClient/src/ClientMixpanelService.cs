/*
 * Client-side proxy that forwards Mixpanel analytics events to the host. Each of the three named
 * helpers builds a MixpanelSendEventArgs with a fixed event name and key and passes it to
 * SendEvent. SendEvent logs its own method name and sends one request.
 */
using System;
using System.Reflection;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    using Log = Dalrotia.Optimizer.Common.Tools.Log;

    public class ClientMixpanelService : ClientBaseService, IMixpanelServiceClient
    {
        protected override Type HostServiceType
        {
            get { return typeof(IMixpanelServiceHost); }
        }

        public DefaultResponse SendAppOpenedEvent()
        {
            var args = new MixpanelSendEventArgs(MixpanelEventName.AppOpened, MixpanelEventKey.Source, "");

            return SendEvent(args);
        }

        public DefaultResponse SendClickEvent(MixpanelEventSectionArgs args)
        {
            // Click and ShowScreen differ only in event name. Both copy the section from the
            // caller's args, so null args throws before any request is made.
            var mixpanelArgs = new MixpanelSendEventArgs(MixpanelEventName.Click, MixpanelEventKey.Section,
                                                         args.Section);

            return SendEvent(mixpanelArgs);
        }

        public DefaultResponse SendShowScreenEvent(MixpanelEventSectionArgs args)
        {
            var mixpanelArgs = new MixpanelSendEventArgs(MixpanelEventName.ShowScreen, MixpanelEventKey.Section,
                                                         args.Section);

            return SendEvent(mixpanelArgs);
        }

        public DefaultResponse SendEvent(MixpanelSendEventArgs args)
        {
            // Every event, whichever helper it came through, logs the same entry, "SendEvent",
            // because the name is taken from this method.
            Log.Info(Optimizer.Common.Tools.LogModule.Console, MethodBase.GetCurrentMethod().Name);

            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
