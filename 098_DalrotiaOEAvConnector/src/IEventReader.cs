using System;
using System.Collections.Generic;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.AvConnector
{
    public interface IEventReader
    {
        event EventHandler<EventArgs<WinAvEvent>> EventCreated;
        /// <summary>
        /// The handler is called once, with an empty list when the read fails or times out.
        /// </summary>
        void ReadAsync(long lastEventId, ReadResultHandler resultHandler);
    }

    /// <summary>
    /// Receives an empty list when the read fails or times out.
    /// </summary>
    public delegate void ReadResultHandler(List<WinAvEvent> events);
}
