/*
 * Sends a batch of events; the handler reports whether the backend accepted it.
 */
using System.Collections.Generic;
using Dalrotia.OE.AvConnector.Interface;

namespace Dalrotia.OE.AvConnector
{
    public interface IEventSender
    {
        void SendAsync(IList<WinAvEvent> events, SendResultHandler resultHandler);
    }

    public delegate void SendResultHandler(bool succeeded);
}
