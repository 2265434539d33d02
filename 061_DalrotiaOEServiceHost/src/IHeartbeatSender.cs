/*
 * Declares a single SendHeartbeat call with no arguments or result.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IHeartbeatSender
    {
        void SendHeartbeat();
    }
}
