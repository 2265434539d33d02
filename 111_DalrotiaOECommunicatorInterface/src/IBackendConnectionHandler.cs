/*
 * Contract for handling a backend message given as command and text, with its Session and
 * MessageAcl.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    public interface IBackendConnectionHandler
    {
        void HandleMessage(string command, string message, Session session, MessageAcl messageAcl);
    }
}
