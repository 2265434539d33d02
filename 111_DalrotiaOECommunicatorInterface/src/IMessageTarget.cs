/*
 * Abstracts a message destination: ExecuteRequest returns a reply Message, while send methods take
 * a Message or serialized string and return SendMessageResult.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
	public interface IMessageTarget
	{
		Message ExecuteRequest(Message msg, Session session);

		SendMessageResult SendMessage(Message msg, Session session);

		SendMessageResult SendMessage(string serializedMessage, Session session);

		SendMessageResult SendAcpMessage(string serializedMessage, Session session);
	}
}
