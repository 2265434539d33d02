/*
 * Sends messages over a connection, either returning a reply message or returning nothing.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator
{
    public interface ISecureConnection
    {
        Message ExecuteRequest( Message msg );
        void SendMessage( Message msg );
        void SendMessage( string serializedMessage );
    }
}
