/*
 * Exposes a Stopwatch through IStopwatch with a fresh instance per resolve; Restart zeroes the
 * elapsed time and starts timing again.
 */
using System.Diagnostics;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    [ExportEx(typeof(IStopwatch))]
    [TransientReuse]
    public class StopwatchWrapper : Stopwatch, IStopwatch
    {
        public void Restart()
        {
            Reset();
            Start();
        }

        System.TimeSpan IStopwatch.Elapsed => Elapsed;
    }
}
