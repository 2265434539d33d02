/*
 * Exposes the message broker to WCF clients. It is a single service instance called concurrently,
 * so all shared lists are guarded by locks. Each client registration becomes a WcfRequestHandler
 * bound to the caller's callback channel and Windows user SID, and is registered with the broker.
 * The dispatch methods reuse or create a handler keyed by command and target SID, so replies reach
 * the client through its callback channel. When a client channel closes or faults, every handler
 * bound to it is unregistered.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System;
using System.ServiceModel;

namespace Dalrotia.OE.Communicator
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
		IncludeExceptionDetailInFaults = true,
		ConcurrencyMode = ConcurrencyMode.Multiple)]
	[WcfErrorBehavior]
	[Export(typeof(ICommunicatorService))]
	public class CommunicatorService : ICommunicatorService
	{
		private readonly IMessageBroker messageBroker;
		private readonly ISessionManager sessionManager;
		/// <summary>
		/// Every handler this service has given to the broker. It is read and changed only under
		/// wcfHandlersLock.
		/// </summary>
		private readonly List<WcfRequestHandler> wcfHandlers = new List<WcfRequestHandler>();
		private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
		private readonly object wcfHandlersLock = new object();
		/// <summary>
		/// Holds channels whose Closed and Faulted events are already subscribed, so each channel
		/// is subscribed once.
		/// </summary>
		private readonly List<IContextChannel> channelsWithCallbacks = new List<IContextChannel>();

		internal List<WcfRequestHandler> WcfHandlers
		{
			get
			{
				return this.wcfHandlers;
			}
		}

		/// <summary>
		/// This only works inside a WCF operation, where OperationContext.Current is set. Being
		/// virtual, it can be replaced outside one.
		/// </summary>
		internal virtual ICommunicatorCallbacks CurrentConnectionStateChangeCallbackChannel
		{
			get
			{
				return OperationContext.Current.GetCallbackChannel<ICommunicatorCallbacks>();
			}
		}

		[ImportingConstructor]
		public CommunicatorService(IMessageBroker messageBroker, ISessionManager sessionManager)
		{
			this.messageBroker = messageBroker;
			this.sessionManager = sessionManager;
		}

		public void RegisterWcfMessageChannel(string messagePrefix)
		{
			// An empty prefix is only logged. The registration still goes ahead.
			if (string.IsNullOrEmpty(messagePrefix))
			{
				this.logger.Value.Warn("prefix is empty");
			}
			var callback = CurrentConnectionStateChangeCallbackChannel;
			// The target SID is the Windows identity of the calling client. Messages for that user
			// are routed to this client.
			var userSid = OperationContext.Current.ServiceSecurityContext.WindowsIdentity.User.Value;
			RegisterWcfMessageChannel(messagePrefix, callback, OperationContext.Current.Channel, userSid);
		}

		public void UnregisterWcfMessageChannel(string messagePrefix)
		{
			var callback = CurrentConnectionStateChangeCallbackChannel;
			UnregisterWcfMessageChannel(messagePrefix, callback);
		}

		public void DispatchMessageAsync(string messageId, string command, string jsonMessage, string targetUserSid)
		{
			var handler = GetRelatedRequestHandler(command, targetUserSid);

			// The handler passed here receives the broker's replies and sends them to the calling
			// client's callback channel.
			this.messageBroker.DispatchMessageAsync(messageId, handler, command, jsonMessage,
				sessionManager.GetActiveSession(), targetUserSid);
		}

		public void DispatchMessage(string messageId, string command, string jsonMessage, string targetUserSid)
		{
			var handler = GetRelatedRequestHandler(command, targetUserSid);

			this.messageBroker.DispatchMessage(messageId, handler, command, jsonMessage,
				sessionManager.GetActiveSession(), targetUserSid);
		}

		/// <summary>
		/// It looks up a handler whose prefix equals the command and whose target SID equals the
		/// given SID. If there is none, it creates one bound to the current callback channel and
		/// keeps it in wcfHandlers, so later calls reuse it and cleanup finds it.
		/// </summary>
		private WcfRequestHandler GetRelatedRequestHandler(string command, string targetUserSid)
		{
			lock (this.wcfHandlersLock)
			{
				// the handler needs to be the same (in regard of libs) in order for him to be unregistered later.
				var handler = this.wcfHandlers.Find(h => h.MessagePrefix.Equals(command) && h.TargetUserSid.Equals(targetUserSid));
				if (handler == null)
				{
					handler = new WcfRequestHandler(CurrentConnectionStateChangeCallbackChannel);
					this.wcfHandlers.Add(handler);
				}
				return handler;
			}
		}

		/// <summary>
		/// Always true. Reaching this method at all shows the service is responding.
		/// </summary>
		public bool IsAlive()
		{
			return true;
		}

		private void RegisterChannelFaultedCallback(IContextChannel channel)
		{
			if(this.channelsWithCallbacks.Contains(channel))
			{
				// the "Equals" method of the two channel references is not equal but the references are
				// and the WCF framework gets rather strange if you try to re-register an event handler. :)
				return;
			}

			lock (this.channelsWithCallbacks)
			{
				if (this.channelsWithCallbacks.Contains(channel))
				{
					// similar case to above, but we need it surrounded by thread lock
					return;
				}

				// Subscribing to both events means cleanup runs whether the client closes cleanly
				// or the channel faults.
				channel.Closed += OnChannelClosedOrFaulted;
				channel.Faulted += OnChannelClosedOrFaulted;
				this.channelsWithCallbacks.Add(channel);
			}
		}

		private void OnChannelClosedOrFaulted(object sender, EventArgs e)
		{
			this.logger.Value.Debug("Channel {0} is in closed/faulted state, removing event handlers", ((IContextChannel)sender).LocalAddress);

			// Cleanup runs only when the sender is also the callback channel type. The handlers
			// were stored by their callback channel, and that is what they are compared against.
			if (sender is ICommunicatorCallbacks)
			{
				RemoveEventHandlersForChannel(sender as ICommunicatorCallbacks);
			}
		}

		private void RemoveEventHandlersForChannel(ICommunicatorCallbacks communicatorCallbacksChannel)
		{
			lock (this.wcfHandlersLock)
			{
				var handlersToRemove = this.wcfHandlers.FindAll(handler => handler.Channel.Equals(communicatorCallbacksChannel));
				foreach (var handler in handlersToRemove)
				{
					this.messageBroker.UnregisterMessageHandler(handler, handler.MessagePrefix);
					this.wcfHandlers.Remove(handler);
				}
			}
		}

		internal void RegisterWcfMessageChannel(string messagePrefix, ICommunicatorCallbacks channel, IContextChannel contextChannel, string targetUserSid)
		{
			// RegisterChannelFaultedCallback runs while wcfHandlersLock is held and takes the
			// channelsWithCallbacks lock inside it. Always take the two locks in this order.
			lock (this.wcfHandlersLock)
			{
                var wcfHandler = new WcfRequestHandler(channel, messagePrefix, targetUserSid);
				this.wcfHandlers.Add(wcfHandler);
				this.messageBroker.RegisterMessageHandler(wcfHandler, messagePrefix, targetUserSid);
				RegisterChannelFaultedCallback(contextChannel);
			}
		}

		internal void UnregisterWcfMessageChannel(string messagePrefix, ICommunicatorCallbacks currentChannel)
		{
			lock (this.wcfHandlersLock)
			{
				// Only handlers bound to both this caller's channel and this prefix are removed,
				// so other clients' registrations for the same prefix stay in place.
				var handlersToRemove = this.wcfHandlers.FindAll(handler => handler.Channel.Equals(currentChannel) && handler.MessagePrefix.Equals(messagePrefix));
				foreach (var handler in handlersToRemove)
				{
					this.messageBroker.UnregisterMessageHandler(handler, messagePrefix);
					this.wcfHandlers.Remove(handler);
				}
			}
		}

		/// <summary>
		/// The handler is bound to the caller's callback channel through GetRelatedRequestHandler.
		/// This must therefore be called inside a WCF operation.
		/// </summary>
		public void RegisterMessageHandler(string messagePrefix, string targetUserSid)
		{
            if (string.IsNullOrEmpty(messagePrefix)) {
                this.logger.Value.Warn("prefix is empty2");
            }
		    var handler = GetRelatedRequestHandler(messagePrefix, targetUserSid);
		    this.messageBroker.RegisterMessageHandler(handler, messagePrefix, targetUserSid); 
		}
	}
}
