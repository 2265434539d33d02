/*
 * Contract for a proxy whose Connect returns a bool and which raises Connected and Disconnected
 * events.
 */
using System;

namespace Dalrotia.OE.Communicator.Interface
{
    public interface IClientProxy
    {
        event EventHandler<EventArgs> Connected;

        event EventHandler<EventArgs> Disconnected;

        bool Connect();
    }
}
