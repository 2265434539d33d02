/*
 * Turns the broker's asynchronous dispatch into a blocking request/response call. Before
 * dispatching, it records a PendingRequest keyed by the command plus a dot, and it registers
 * itself as the reply handler. HandleMessage matches an incoming command to the first pending
 * prefix and signals that request's wait handle. The calling thread waits up to timeOut for that
 * signal, then returns either the stored response or a TIMED_OUT response. pendingRequests is
 * shared across threads and is always accessed under its own lock.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack;
using ServiceStack.Text;

namespace Dalrotia.OE.Communicator
{
	public class CommunicatorRequestResponseAdapter : IMessageHandler
	{
		/*
		 * This component has to be used for request response messages (only!)
		 * WHEN THE RESPONSE MESSAGE COMMAND IS DIFFERENT FROM THE REQUEST ONE.
		 * Fire and forget messages + event messages SHOULD NOT use this component.
		 * 
		 * The message broker's DispatchMessage() method is synchronous and the WCF
		 * service method should instead return a response, thus the separate component.
		 */

		private readonly IMessageBroker messageBroker;
		private readonly ISessionManager sessionManager;
		private readonly TimeSpan timeOut;
		private readonly List<PendingRequest> pendingRequests = new List<PendingRequest>();

		public CommunicatorRequestResponseAdapter(IMessageBroker messageBroker, ISessionManager sessionManager, TimeSpan timeOut)
		{
			this.messageBroker = messageBroker;
			this.sessionManager = sessionManager;
			this.timeOut = timeOut;
			MessageSerializer.RegisterMessage(NotifMessages.NotifMessageDescriptor);
		}

		/// <summary>
		/// This entry point lets a command through only if it is on SafeCommands and not
		/// blacklisted. Everything else returns null. Commands that pass are dispatched with the
		/// active session.
		/// </summary>
		public string HandleUnsafeRequest(string request, MessageAcl messageAcl)
		{
			var command = MessageSerializer.DeSerializeCommand(request);
			if (command == null)
			{
				return null;
			}

			var activeSession = this.sessionManager.GetActiveSession();
			// Only SVC.EXTERNAL.OPENWEBRESOURCE is aimed at the active session's user. Every other
			// command is sent with a null target SID.
			var targetUserSid = GetUserSidForCommand(command, activeSession);

			if (IsCommandUnsafe(command))
			{
				return null;
			}

			return DispatchRequest(command, request, activeSession, messageAcl, targetUserSid);
		}

		/// <summary>
		/// Accepts any command that is not blacklisted. It is dispatched with no session and no
		/// target user.
		/// </summary>
		public string HandleRequest(string request, MessageAcl messageAcl)
		{
			var command = MessageSerializer.DeSerializeCommand(request);
			if (command == null)
			{
				return null;
			}

			if (IsCommandBlackListed(command))
			{
				return null;
			}


			return DispatchRequest(command, request, null, messageAcl, null);
		}

		private static readonly List<string> BlacklistedCommands = new List<string>
		{
			"SVC.SPEEDUP.TRIAL_SCAN.START",
			"SVC.DEPLOY",
			"NOTIF.UPDATE",
		};

		private static readonly List<string> SafeCommands = new List<string>
		{
			"SYSTRAY.START",
			"SYSTRAY.STOP",
			"SVC.EXTERNAL.ISUNINSTALLATIONBLOCKING",
			"SVC.EXTERNAL.OPENWEBRESOURCE",
		};

		private bool IsCommandUnsafe(string command)
		{
			// Being blacklisted wins over being on the safe list. A command that is on both lists
			// is still rejected.
			return !SafeCommands.Contains(command) || IsCommandBlackListed(command);
		}

		private string GetUserSidForCommand(string command, Session session)
		{
			if (command == "SVC.EXTERNAL.OPENWEBRESOURCE")
			{
				return session.UserSid;
			}

			return null;
		}

		private bool IsCommandBlackListed(string command)
		{
			return BlacklistedCommands.Contains(command);
		}

		private string DispatchRequest(string command, string message, Session session, MessageAcl messageAcl, string targetUserSid)
		{
			// The dot means a request "X.Y" matches responses such as "X.Y.Z" but not "X.YZ".
			// HandleMessage compares incoming commands by StartsWith against this prefix.
			var responseCommandPrefix = command + ".";

			// The pending entry is added before the dispatch, so a response that arrives
			// immediately still finds its request.
			var pendingRequest = AddPendingRequest(responseCommandPrefix);
			var request = MessageSerializer.DeSerializeMessage(command, message);

			this.messageBroker.DispatchRequestAsync(request, session, this, targetUserSid, messageAcl);

			// On timeout the entry is removed under the lock, so a late response is ignored. The
			// caller gets a response whose command is the request's command plus ".TIMED_OUT",
			// keeping the request Id.
			if (!pendingRequest.WaitHandle.WaitOne(this.timeOut))
			{
				lock (this.pendingRequests)
				{
					this.pendingRequests.Remove(pendingRequest);
				}

				return MessageSerializer.SerializeMessage(Message.CreateResponse(request.Id, command + ".TIMED_OUT"));
			}

			if (command == "SVC.EXTERNAL.OPENWEBRESOURCE")
			{
				// Here the response is parsed, CommandId is rebuilt from its Command, and the
				// message is serialized again. Every other command returns the raw response text
				// unchanged.
				var message1 = pendingRequest.ResponseMessage.FromJson<Message>(); 
				message1.CommandId = new Message.MessageCommand(message1.Command);
				return message1.ToJson();
			}

			return pendingRequest.ResponseMessage;
		}


		public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
		{
			PendingRequest pendingRequest = null;
			lock (this.pendingRequests)
			{
				// If several pending requests share a prefix, the oldest one matching gets the
				// response. Later ones keep waiting.
				foreach (var pending in this.pendingRequests)
				{
					if (command.StartsWith(pending.Command))
					{
						pendingRequest = pending;
						break;
					}
				}

				if (pendingRequest != null)
				{
					// Removing the entry, storing the response and setting the handle all happen
					// under the lock. A response can therefore never reach a request that has
					// already timed out and been removed.
					this.pendingRequests.Remove(pendingRequest);
					pendingRequest.ResponseMessage = message;
					pendingRequest.WaitHandle.Set();
				}
			}
		}

		private PendingRequest AddPendingRequest(string responseMessageCommand)
		{
			// ManualReset keeps the handle signalled once set, so the waiting thread sees the
			// response even if Set runs before WaitOne.
			var newPendingRequest = new PendingRequest { Command = responseMessageCommand, WaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset) };
			lock (this.pendingRequests)
			{
				this.pendingRequests.Add(newPendingRequest);
			}

			return newPendingRequest;
		}

		private class PendingRequest
		{
			public string Command { get; set; }
			public string ResponseMessage { get; set; }
			public EventWaitHandle WaitHandle { get; set; }
		}
	}
}
