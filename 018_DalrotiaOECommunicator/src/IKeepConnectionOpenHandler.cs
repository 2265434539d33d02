/*
 * Declares a contract that starts with an interval and a duration, then stops.
 */
using System;

namespace Dalrotia.OE.Communicator
{
    public interface IKeepConnectionOpenHandler
    {
        void Start(TimeSpan interval, TimeSpan duration);
        void Stop();
    }
}
