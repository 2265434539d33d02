/*
 * Forwards a fixed set of broker commands to the backend. At construction it registers itself with
 * the message broker for every command in its three lists. Each message it receives is parsed
 * once, only to read its Command and Id, and is then handed with its raw JSON to
 * ICommunicator.SendMessage. That method then applies its own session, token and queue rules.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Dalrotia.OE.Communicator
{
	[Export(typeof(ICommunicatorMessageReceiver))]
	public class CommunicatorMessageReceiver : IMessageHandler, ICommunicatorMessageReceiver
	{
		private readonly ICommunicator communicator;
		private readonly IMessageBroker messageBroker;

		/// <summary>
		/// The three lists differ only in grouping. HandleMessage treats every command the same
		/// way, whichever list it came from.
		/// </summary>
		private readonly List<string> anonymousUserMessages = new List<string>
		{
			"AUTH.LOGIN.GENERATE_ADLU"
		};

		private readonly List<string> registeredUserMessages = new List<string>
		{
			"AUTH.LOGIN.GENERATE_OTLU",
			"EVENT.NEW"
		};

		private readonly List<string> automaticAutenticationMessages = new List<string>
		{
			"SVC.LICENSE.CHANGE",
			"SVC.DEPLOY_REQUEST",
			"SVC.DEPLOY_STATUS",
			"SVC.MANIFEST.CHECK_UPDATE",
			"SVC.DEPLOY.ERROR",
			"NOTIF.UPDATE.SUCCESS",
			"AOE.CALL.SUCCESS",
			"AOE.CALL.ERROR"
		};

		[ImportingConstructor]
		public CommunicatorMessageReceiver(ICommunicator communicator, IMessageBroker messageBroker)
		{
			this.communicator = communicator;
			this.messageBroker = messageBroker;

			RegisterBackendMessages();
		}

		private void RegisterBackendMessages()
		{
			this.anonymousUserMessages.ForEach(command => this.messageBroker.RegisterMessageHandler(this, command));
			this.registeredUserMessages.ForEach(command => this.messageBroker.RegisterMessageHandler(this, command));
			this.automaticAutenticationMessages.ForEach(command => this.messageBroker.RegisterMessageHandler(this, command));
		}

		public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
		{
			// The command, session and ACL given by the broker are ignored. Routing depends only
			// on the content of the message.
			this.communicator.SendMessage(GetMessageInformation(message));
		}

		private MessageInformation GetMessageInformation(string message)
		{
			var deserializedMessage = MessageSerializer.DeSerializeMessage(message);

			return new MessageInformation
			{
				RawMessage = message,
				Command = deserializedMessage.Command,
				Id = deserializedMessage.Id
			};
		}
	}
}
