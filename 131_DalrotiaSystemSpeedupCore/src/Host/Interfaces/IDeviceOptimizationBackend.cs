/*
 * Wraps one external process for device optimization: start it with a parameter string and wait,
 * write to its standard input, echo text to console output, and terminate it. Exit and output
 * lines arrive through the two events.
 */
using System.Diagnostics;

namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    public interface IDeviceOptimizationBackend
    {
        void StartProcessAndWait(string parameters);

        event System.EventHandler ProcessExited;
        event DataReceivedEventHandler ProcessOnOutputDataReceived;

        void WriteToStandardInput(string msg);

        void WriteToConsoleOut(string msg);

        void TerminateProcess();
    }
}
