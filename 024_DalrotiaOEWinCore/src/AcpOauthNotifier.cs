/*
 * Subscribes at construction to backend notifications on "/v2/oauth" and turns those carrying a
 * bearer token into NotificationReceived events. Each notification is serialized back to JSON and
 * read again as an object whose "payload" holds the token. The permanent-connection URL is then
 * copied from the notification header onto that token.
 */
using System;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;
using ServiceStack.Text;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
	[Export(typeof(IAcpOauthNotifier))]
	public class AcpOauthNotifier : IAcpOauthNotifier
	{
		private readonly IAcpMessageBroker messageBroker;

		[ImportingConstructor]
		public AcpOauthNotifier(IAcpMessageBroker messageBroker)
		{
			this.messageBroker = messageBroker;

			messageBroker.CreateSubscription(new ResourceLocation
			{
				Host = "backend",
				Path = "/v2/oauth"
			}, OnOauthNotification);
		}

		public event EventHandler<AcpOAuthEventArgs> NotificationReceived;

        private void OnOauthNotification(Notification notification)
        {
            OauthNotification oauthNotification = ConvertToOauthNotification(notification);
            // TokenType is compared lower-cased, so "Bearer" and "bearer" both pass; notifications
            // with no payload or another token type are dropped without an event.
            if (oauthNotification?.Payload != null && oauthNotification.Payload.TokenType.ToLower() == "bearer")
            {
                oauthNotification.Payload.PermanentConnection = notification.Headers.Get("X-Dalrotia-Permanent-Connection-Url");
                NotificationReceived.SafeInvoke(this, new AcpOAuthEventArgs(oauthNotification.Payload));
            }
        }

		private OauthNotification ConvertToOauthNotification(Notification notification)
		{
			string serializedNotification = AcpMessageSerializer.Instance.SerializeToJson(notification);
			return JsonSerializer.DeserializeFromString<OauthNotification>(serializedNotification);
		}

		[DataContract]
		private class OauthNotification
		{
			[DataMember(Name = "payload")]
			public AcpOAuthToken Payload { get; set; }
		}
	}
}
