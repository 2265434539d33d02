/*
 * Receives a dispatched message as its command name and message text.
 */
namespace Dalrotia.OE.Communicator
{
    public interface IMessageHandler
    {
        void HandleMessage( string command, string message );
    }
}
