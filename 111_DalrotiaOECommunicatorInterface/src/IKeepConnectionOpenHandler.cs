/*
 * Contract to start and stop; one Start overload takes an interval and a timeout.
 */
using System;

namespace Dalrotia.OE.Communicator.Interface
{
    public interface IKeepConnectionOpenHandler
    {
        void Start();
        void Start(TimeSpan interval, TimeSpan timeout);
        void Stop();
    }
}
