/*
 * Adds an OAuth bearer header to outgoing ACP notifications, requests and responses, then hands
 * them to the base adapter. When no valid token exists, it holds them back instead. A message sent
 * without a valid token goes into a locked queue and starts authentication. When the validator
 * later reports success, the queue is drained on a thread pool thread by sending each message
 * again through the same Send overloads. Incoming channel messages go to the remote message
 * processor; a 401 reply also stores the error and starts a token refresh.
 */
using System;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Messages;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.Acp.Messages.JsonApi;
using System.Threading;
using System.Net;

using Message = Dalrotia.Acp.Messages.Message;
namespace Dalrotia.OE.WinCore
{
	[Export(typeof(IAcpCommunicatorAdapter))]
	public class AcpCommunicatorAdapter : AdapterBase, IAcpCommunicatorAdapter
	{
		private readonly ITokenProvider tokenProvider;
		private readonly ICommunicatorChannel communicatorChannel;
		private readonly IAcpOauthValidator acpOauthValidator;
		private readonly IUnauthorizedErrorStorage unauthorizedErrorStorage;
		private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

		/// <summary>
		/// Holds Notification, Request and Response objects typed as object; every access takes
		/// messageQueueLock because Send and the drain can run on different threads.
		/// </summary>
		private readonly Queue<object> messageQueue = new Queue<object>();
		private readonly object messageQueueLock = new object();

		[ImportingConstructor]
		public AcpCommunicatorAdapter(
			ICommunicatorChannel communicatorChannel,
			IRemoteMessageProcessor communicatorMessageProcessor,
			IAcpOauthValidator acpOauthValidator,
			ITokenProvider tokenProvider,
			IUnauthorizedErrorStorage unauthorizedErrorStorage,
			[Import("LauncherHost")] string localHost)
			: base(communicatorChannel, communicatorMessageProcessor, localHost)
		{
			this.acpOauthValidator = acpOauthValidator;
			this.tokenProvider = tokenProvider;
			this.unauthorizedErrorStorage = unauthorizedErrorStorage;

			RemoteMessageProcessor.Initialize("backend", this);

			this.communicatorChannel = communicatorChannel;
			this.communicatorChannel.Received += OnReceived;
            this.acpOauthValidator.AuthenticationChanged += OnAuthenticationChanged;

			logger.Value.Debug("AcpCommunicatorAdapter started with localhost " + localHost);
		}

        private void OnAuthenticationChanged(object sender, AcpOAuthEventArgs acpOAuthEventArgs)
        {
            if (acpOAuthEventArgs.IsAuthenticated)
			{
                // Draining on the thread pool keeps the validator's event raiser from waiting on
                // all the resends.
                ThreadPool.QueueUserWorkItem(o => HandleQueuedMessages());
                return;
			}
            // Joins every error into one string for the warning, e.g. two errors give " T1: D1.
            // T2: D2.".
            var error = acpOAuthEventArgs.Errors.Aggregate(string.Empty, (current, error1) => current + " " + error1.Title + ": " + error1.Detail + ".");
            logger.Value.Warn("Authentication failed. Error(s):{0}", error);
		}

		private void OnReceived(object sender, MessageReceivedEventArgs<Message> acpMessageReceivedEventArgs)
		{
			// The 401 message is still passed to the processor below; the refresh runs alongside
			// it rather than replacing it.
			if (acpMessageReceivedEventArgs.Message.StatusCode == HttpStatusCode.Unauthorized)
			{
				unauthorizedErrorStorage.SetError(acpMessageReceivedEventArgs.Message);
				acpOauthValidator.RefreshAuthenticationAsync();
			}
			// Send is handed over as the reply callback, so replies also get the token header or
			// are queued.
			RemoteMessageProcessor.ProcessMessage(acpMessageReceivedEventArgs.Message, Send);
		}

		public override void Send(Notification notification)
		{
            if (acpOauthValidator.HasValidToken())
			{
				notification.Headers.Append("Authorization", tokenProvider.GetAccessTokenAsBearer());
				base.Send(notification);
			}
			else
			{
				lock (messageQueueLock)
				{
					// The message waits until AuthenticationChanged reports IsAuthenticated; each
					// unauthenticated Send starts another AuthenticateAsync.
					messageQueue.Enqueue(notification);
				}
				acpOauthValidator.AuthenticateAsync();
			}
		}

		public override void Send(Request request)
		{
            if (acpOauthValidator.HasValidToken())
            {
                request.Headers.Append("Authorization", tokenProvider.GetAccessTokenAsBearer());
				base.Send(request);
			}
			else
			{
				lock (messageQueueLock)
				{
					messageQueue.Enqueue(request);
				}
				acpOauthValidator.AuthenticateAsync();
			}
		}

		public override void Send(Response response)
		{
            if (acpOauthValidator.HasValidToken())
            {
                response.Headers.Append("Authorization", tokenProvider.GetAccessTokenAsBearer());
				base.Send(response);
			}
			else
			{
				lock (messageQueueLock)
				{
					messageQueue.Enqueue(response);
				}
				acpOauthValidator.AuthenticateAsync();
			}
		}

		private void HandleQueuedMessages()
		{
			object message;
			int pending;
			lock (messageQueueLock)
			{
				// The count is read once so the loop handles only messages queued before it began:
				// if the token is invalid again, Send queues each one again, and with 3 pending
				// the loop still stops after 3 instead of cycling forever.
				pending = messageQueue.Count;
			}
			while (pending-- > 0 && TryDequeueNextMessage(out message))
			{
				if (message is Notification)
				{
					Send(message as Notification);
				}
				else if (message is Request)
				{
					Send(message as Request);
				}
				else if (message is Response)
				{
					Send(message as Response);
				}
				else
				{
					logger.Value.Warn("Not able to handle message, message is not a correct acp message.");
				}
			}
		}

		/// <summary>
		/// Checking and dequeuing under one lock means a concurrent drain can't take the last item
		/// between the Count check and Dequeue.
		/// </summary>
		private bool TryDequeueNextMessage(out object message)
		{
			lock (messageQueueLock)
			{
				if (messageQueue.Count > 0)
				{
					message = messageQueue.Dequeue();
					return true;
				}
				else
				{
					message = null;
					return false;
				}
			}
		}
	}
}
