// The interface the service host's SpeedupTrialScan is exported as (first commit lacks it).
using System;

namespace Dalrotia.OE.Communicator.Interface.Speedup
{
    /// <summary>Runs the Speedup trial scan on the backend's request (it handles the trial-scan start messages).</summary>
    public interface ISpeedupTrialScan : IDisposable
    {
    }
}
