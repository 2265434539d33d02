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
        /// The handler is called at most once; it may not be called at all if the read fails
        /// without timing out.
        /// </summary>
        void ReadAsync(long lastEventId, ReadResultHandler resultHandler);
    }

    /// <summary>
    /// Receives an empty list when the read times out.
    /// </summary>
    public delegate void ReadResultHandler(List<WinAvEvent> events);
}
