/*
 * Adds extension methods on IMixpanelServiceClient that turn UI analytics events into
 * MixpanelSendEventArgs and pass each to SendEvent. Each helper fixes the event name and key for
 * one kind of event, so callers supply only the value. The kinds are a general app event, a click,
 * a screen shown, app start, an advertisement view or click, and a feature use.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public static class MixpanelHelper
    {
        public static void SendGeneralEvent(this IMixpanelServiceClient service, string value)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.AppEvent, MixpanelEventKey.EventValue, value));
        }

        /// <summary>
        /// Sends the reason and the data as two key/value pairs on one AppEvent, using the
        /// dictionary form of the arguments.
        /// </summary>
        public static void SendGeneralEvent(this IMixpanelServiceClient service, string reason, string data)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.AppEvent, new Dictionary<MixpanelEventKey, string>
                {
                    {MixpanelEventKey.EventValue, reason},
                    {MixpanelEventKey.EventData, data}
                }));
        }

        public static void SendClickEvent(this IMixpanelServiceClient service, string value)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.Interaction, MixpanelEventKey.Interaction, value));
        }

        public static void SendUpgradeClickEvent(this IMixpanelServiceClient service, string page)
        {
            // The constructor sets the Interaction pair. Appending Page to Keys and the page to
            // Values in the same order attaches the page as a second pair.
            var e = new MixpanelSendEventArgs(MixpanelEventName.Interaction, MixpanelEventKey.Interaction, "UpgradeNow");
            e.Keys.Add(MixpanelEventKey.Page);
            e.Values.Add(page);
            service.SendEvent(e);
        }

        public static void SendSkipUpgradeClickEvent(this IMixpanelServiceClient service, string page)
        {
            // Same shape as SendUpgradeClickEvent; only the interaction value differs.
            var e = new MixpanelSendEventArgs(MixpanelEventName.Interaction, MixpanelEventKey.Interaction, "SkipUpgradeNow");
            e.Keys.Add(MixpanelEventKey.Page);
            e.Values.Add(page);
            service.SendEvent(e);
        }

        public static void SendShowScreenEvent(this IMixpanelServiceClient service, string value)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.ShowScreen, MixpanelEventKey.Interaction, value));
        }

        public static void SendAppOpenedEvent(this IMixpanelServiceClient service)
        {
            // App start carries no payload, so the key is None and the value is empty.
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.AppOpened, MixpanelEventKey.None, string.Empty));
        }

        public static void SendAdvertismentShowEvent(this IMixpanelServiceClient service, string url)
        {
            // The advertisement address is sent under the Page key, while a click reports its link
            // under Href.
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.Advertisement, MixpanelEventKey.Page, url));
        }

        public static void SendAdvertismentClickEvent(this IMixpanelServiceClient service, string href)
        {
            service.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.AdvertisementClicked, MixpanelEventKey.Href, href));
        }

        public static void NotifyFeatureUsed(this IMixpanelServiceClient service, FeatureUsedFeature feature)
        {
            // FeatureUsedTracker supplies the event name, key and value for the feature. A null
            // result means nothing is sent for that feature.
            var data = FeatureUsedTracker.GetMixpanelData(feature);

            if (null == data)
            {
                return;
            }
            service.SendEvent(new MixpanelSendEventArgs(data.EventName, data.EventKey, data.EventValue));
        }
    }
}
