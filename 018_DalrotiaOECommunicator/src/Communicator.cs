/*
 * Relays messages between this process and the backend connection, and sends nothing until a valid
 * OAuth token exists. SendMessage checks the active session first. With a token it sends under
 * connectionLock. Without one it queues the message and starts authentication.
 * OnAuthenticationChanged later either sends the queue again on the thread pool or answers every
 * queued message with an error. Messages arriving from the backend are handed to the message
 * broker, and any reply a handler produces goes back out through SendMessage. connectionLock is
 * shared with ExecuteRequest, so a request and a send never use rpcMessageTarget at the same time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack;
using ServiceStack.Text;

namespace Dalrotia.OE.Communicator
{
	[Export(typeof(ICommunicator))]
	public class Communicator : ICommunicator
	{
		private readonly WinCore.Lazy<ILogger> logger =
			new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

		/// <summary>
		/// Held around every call into rpcMessageTarget, so synchronous requests and sends are
		/// serialized.
		/// </summary>
		private readonly object connectionLock = new object();
		private readonly IRpcMessageTarget rpcMessageTarget;
		private readonly IMessageBroker messageBroker;
		private readonly ISessionManager sessionManager;
		private readonly IBackendConnectionEventTracker backendConnectionEventTracker;
		/// <summary>
		/// Holds messages waiting for authentication, in the order they were sent. It is only
		/// touched under messageQueueLock.
		/// </summary>
		internal readonly Queue<MessageInformation> MessageQueue = new Queue<MessageInformation>();
		private readonly object messageQueueLock = new object();
		private readonly IAcpOauthValidator acpOauthValidator;
		private readonly IKeepConnectionOpenHandler connectionOpenHandler;

		[ImportingConstructor]
		public Communicator(IRpcMessageTarget rpcMessageTarget, IMessageBroker messageBroker, ISessionManager sessionManager, IBackendConnectionEventTracker backendConnectionEventTracker, IAcpOauthValidator acpOauthValidator, IKeepConnectionOpenHandler connectionOpenHandler)
		{
			this.rpcMessageTarget = rpcMessageTarget;
			this.messageBroker = messageBroker;
			this.sessionManager = sessionManager;
			this.backendConnectionEventTracker = backendConnectionEventTracker;
			this.acpOauthValidator = acpOauthValidator;
			this.connectionOpenHandler = connectionOpenHandler;
			// The handlers are subscribed before Initialize runs, so events raised during
			// construction can reach a partly initialized instance.
			this.acpOauthValidator.AuthenticationChanged += OnAuthenticationChanged;
			this.acpOauthValidator.AnonymousToRegistered += OnAnonymousToRegistered;
			this.sessionManager.ActiveSessionChanged += (sender, args) => ActiveSessionChanged(args.NewActiveSession);
			this.rpcMessageTarget.MessageReceived += SecureConnectionMessageReceived;

			Initialize();
		}

		public Message ExecuteRequest(Message msg)
		{
			lock (this.connectionLock)
			{
				return this.rpcMessageTarget.ExecuteRequest(msg);
			}
		}

		/// <summary>
		/// A message that fails is never thrown back to the caller. It comes back as a
		/// BACKEND.SEND_MESSAGE.ERROR response that carries the message Id, so the sender can match
		/// it.
		/// </summary>
		public void SendMessage(MessageInformation messageInformation)
		{
			var session = this.sessionManager.GetActiveSession();
			if (!session.IsValid)
			{
				this.DispatchSendMessageError(messageInformation.Id, "Session is not valid.", session);
				return;
			}

			// Without a token, nothing is sent. The message waits in the queue until
			// OnAuthenticationChanged reports the outcome of authentication.
			if (this.acpOauthValidator.HasValidToken())
			{
				lock (this.connectionLock)
				{
					var sendMessageResult = this.rpcMessageTarget.SendMessage(messageInformation);
					if (!sendMessageResult.Success)
					{
						this.DispatchSendMessageError(messageInformation.Id, sendMessageResult.ErrorMessage, session);
						this.backendConnectionEventTracker.TrackError(sendMessageResult.ErrorMessage, messageInformation.Command);
					}
				}
			}
			else
			{
				AddMessageToQueue(messageInformation);
				this.acpOauthValidator.AuthenticateAsync();
			}
		}

		private void OnAnonymousToRegistered(object sender, EventArgs e)
		{
			var session = sessionManager.GetActiveSession();
			var message = Message.CreateNotification("SYSTRAY.SUCCESSFULLY_LOGGED_IN");
			this.messageBroker.DispatchNotificationAsync(message, session, session.UserSid);
		}

		private void AddMessageToQueue(MessageInformation messageInformation)
		{
			lock (this.messageQueueLock)
			{
				MessageQueue.Enqueue(messageInformation);
			}
		}

		/// <summary>
		/// Any authentication result stops the periodic anonymous-registration check. Queued
		/// messages are then processed on the thread pool, so the event raiser is not blocked.
		/// </summary>
		private void OnAuthenticationChanged(object sender, AcpOAuthEventArgs acpOAuthEventArgs)
		{
			StopPeriodicalAnonymousUserRegistrationCheck();
			if (acpOAuthEventArgs.IsAuthenticated)
			{
				ThreadPool.QueueUserWorkItem(o => HandleQueuedMessages());
			}
			else
			{
				// Joins all errors into one text. For example, errors (Title "A", Detail "B") and
				// (Title "C", Detail "D") become " A: B. C: D.". With no errors the text is empty.
				var errorMessage = acpOAuthEventArgs.Errors
					.Aggregate(string.Empty, (current, error) => current + " " + error.Title + ": " + error.Detail + ".");

				this.logger.Value.Warn("Authentication failed. Error(s):{0}", errorMessage);

				ThreadPool.QueueUserWorkItem(o => HandleErrorForQueuedMessages(errorMessage));
			}
		}

		private void HandleErrorForQueuedMessages(string errorMessage)
		{
			var session = this.sessionManager.GetActiveSession();
			MessageInformation message;
			while (TryDequeueNextMessage(out message))
			{
				this.DispatchSendMessageError(message.Id, errorMessage, session);
			}
		}


		/// <summary>
		/// Takes each queued message once through SendMessage. If the token is no longer valid by then,
		/// SendMessage queues it again and starts authentication, whose result sends it later.
		/// </summary>
		private void HandleQueuedMessages()
		{
			MessageInformation messageToSend;
			// The count is read once, before the loop. If the token has expired and SendMessage
			// queues a message again, this pass does not pick it up a second time. With 3 queued
			// messages, at most 3 are dequeued, so the loop cannot spin forever.
			int pending;
			lock (this.messageQueueLock)
			{
				pending = MessageQueue.Count;
			}
			while (pending-- > 0 && TryDequeueNextMessage(out messageToSend))
			{
				SendMessage(messageToSend);
			}
		}

		private bool TryDequeueNextMessage(out MessageInformation messageInformation)
		{
			lock (this.messageQueueLock)
			{
				if (MessageQueue.Count > 0)
				{
					messageInformation = MessageQueue.Dequeue();
					return true;
				}

				messageInformation = null;
				return false;
			}
		}

		private void DispatchSendMessageError(string messageId, string errorMessage, Session session)
		{
			var sendMessageError = new SendBackendErrorMessage { ErrorMessage = errorMessage };
			var message = Message.CreateResponse(messageId,"BACKEND.SEND_MESSAGE.ERROR", sendMessageError);
			this.messageBroker.DispatchMessageAsync(messageId, null, message.Command, message.ToJson(), session, session.UserSid, MessageAcl.UserOnly);
		}

		/// <summary>
		/// Runs until the connectionOpenHandler stops it: on any authentication change, or when the
		/// active session becomes invalid.
		/// </summary>
		public void PeriodicallyCheckAnonymousUserRegistration(TimeSpan pollInterval, TimeSpan pollTimeout)
		{
			this.connectionOpenHandler.Start(pollInterval, pollTimeout);
		}

		private void StopPeriodicalAnonymousUserRegistrationCheck()
		{
			this.connectionOpenHandler.Stop();
		}

		private void ActiveSessionChanged(Session newActiveSession)
		{
			if (!newActiveSession.IsValid)
			{
				StopPeriodicalAnonymousUserRegistrationCheck();
			}
		}

		private void SecureConnectionMessageReceived(object sender, SecureConnectionMessageReceivedEventArgs args)
		{
			// An auth-needed notice only starts a token refresh. The message is still dispatched
			// below like any other.
			if (args.Command == "SERVER.AUTH_NEEDED")
			{
				this.acpOauthValidator.RefreshAuthenticationAsync();
			}

			var session = this.sessionManager.GetActiveSession();
			// The Id of the incoming request is read from its JSON, so the broker can link replies
			// to it.
			var requestMsgId = args.Message.FromJson<Message>().Id;

			// Each reply a broker handler gives is serialized and sent back to the backend through
			// SendMessage. It therefore follows the same session, token and queue rules.
			var callbackMessageHandler = new CallbackMessageHandler((message, sess, acl) =>
			{
				var jsonRequest = MessageSerializer.SerializeMessage(message);
				SendMessage(new MessageInformation
				{
					Command = message.Command,
					Id = message.Id,
					RawMessage = jsonRequest
				});
			});

			// BackendOnly limits this dispatch to handlers that accept messages from the backend.
			this.messageBroker.DispatchMessageAsync(requestMsgId, callbackMessageHandler, args.Command, args.Message, session, session.UserSid, MessageAcl.BackendOnly);
		}

		private void Initialize()
		{
			// This is a process-wide ServiceStack setting. It leaves type information out of JSON
			// output, and every other serializer user sees the change too.
			JsConfig.ExcludeTypeInfo = true;

			// The descriptors must be registered before any message is serialized or deserialized,
			// which is why the constructor calls this.
			MessageSerializer.RegisterMessages(CommunicatorMessages.MessageDescriptors);
			MessageSerializer.RegisterMessages(ConnectionMessages.MessageDescriptors);
		}
	}
}
