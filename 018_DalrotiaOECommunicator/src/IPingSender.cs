/*
 * Declares a contract for sending a ping, with or without a boolean result.
 */
namespace Dalrotia.OE.Communicator
{
    public interface IPingSender
    {
        bool Send();
        void SendAsync();
    }
}
