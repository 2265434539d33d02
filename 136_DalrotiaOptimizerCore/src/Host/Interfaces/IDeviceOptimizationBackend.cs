/*
 * Declares a way to run an external process with given parameters, raise events for its output and
 * exit, and send text to its input or console.
 */
using System;
using System.Diagnostics;

namespace Dalrotia.Optimizer.Core.Host.Interfaces
{
    public interface IDeviceOptimizationBackend
    {
         void StartProcessAndWait( string parameters );

         event EventHandler ProcessExited;
             
         event DataReceivedEventHandler ProcessOnOutputDataReceived;

         void WriteToStandardInput(string msg);

         void WriteToConsoleOut( string msg );
    }
}
