/*
 * Subscribes through the message broker to notifications for the launcher's safe-links resource
 * and turns each one into an event carrying the link's URI. A POST notification raises
 * CreateSafeLink and a DELETE raises DeleteSafeLink.
 */
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.UiCore
{
    public class SafeLinkNotifier : ISafeLinkNotifier
    {
        readonly IAcpMessageBroker acpMessageBroker;

        public SafeLinkNotifier(IAcpMessageBroker acpMessageBroker)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.acpMessageBroker.CreateSubscription(new ResourceLocation { Host = "launcher", Path = "/safe-links" }, NotificationHandler);
        }

        public event EventHandler<EventArgs<Uri>> CreateSafeLink;
        public event EventHandler<EventArgs<Uri>> DeleteSafeLink;

        void NotificationHandler(Notification notification)
        {
            var safeLinksNotification = Notification<SafeLinksData>.ConvertFrom(notification);
            // The verb is compared case-sensitively, so "post", or any verb other than POST or
            // DELETE, matches neither branch and the notification is dropped silently.
            if (safeLinksNotification.Verb == "POST")
            {
                // new Uri throws UriFormatException if the payload's string is relative or
                // malformed.
                CreateSafeLink.SafeInvoke(this, new EventArgs<Uri>(new Uri(safeLinksNotification.Payload.Data.Attributes.Uri)));
            }
            else if (safeLinksNotification.Verb == "DELETE")
            {
                DeleteSafeLink.SafeInvoke(this, new EventArgs<Uri>(new Uri(safeLinksNotification.Payload.Data.Attributes.Uri)));
            }
        }
    }

    public interface ISafeLinkNotifier
    {
        event EventHandler<EventArgs<Uri>> CreateSafeLink;
        event EventHandler<EventArgs<Uri>> DeleteSafeLink;
    }
}
