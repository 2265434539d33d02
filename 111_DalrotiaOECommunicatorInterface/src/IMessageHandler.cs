/*
 * Declares a contract for handling one command and its message text within a session, given a
 * message ACL.
 */
namespace Dalrotia.OE.Communicator.Interface
{
    using Dalrotia.OE.WinCore.Interface;

    public interface IMessageHandler
	{
		void HandleMessage(string command, string message, Session session, MessageAcl messageAcl);
	}
}
