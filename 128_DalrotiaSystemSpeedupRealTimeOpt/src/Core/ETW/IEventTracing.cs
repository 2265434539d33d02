/*
 * Contract for ETW tracing: starting and stopping kernel and user sessions, signalling when each
 * session initializes, and routing named trace events to sensor handlers.
 */
using System;
using Microsoft.Diagnostics.Tracing;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.ETW
{
    public interface IEventTracing
    {
        event EventHandler<EventArgs> OnUserSessionInit;

        event EventHandler<EventArgs> OnKernelSessionInit;
        void StartTraceSessions();

        void StopTraceSessions();


        void RegisterSensorToKernelEvent(string eventName, Action<TraceEvent> handler);
        void RegisterSensorToUserEvent(string eventProvider, string eventName, Action<TraceEvent> handler);
    }
}
