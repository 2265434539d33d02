// Plain stand-in for the ETW trace sessions (the NT kernel logger and the user providers), a
// Windows host part declared nowhere: it keeps the sensors' handlers, and no session delivers events here.
using System;
using System.Collections.Generic;
using Microsoft.Diagnostics.Tracing;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.ETW
{
    public class EventTracing : IEventTracing
    {
        private readonly List<KeyValuePair<string, Action<TraceEvent>>> _handlers = new List<KeyValuePair<string, Action<TraceEvent>>>();

        public event EventHandler<EventArgs> OnUserSessionInit;

        public event EventHandler<EventArgs> OnKernelSessionInit;

        public void StartTraceSessions()
        {
            Log.Warning(LogModule.RTO, "ETW trace sessions are not available on this machine; " + _handlers.Count + " sensor handlers stay idle");
        }

        public void StopTraceSessions() => _handlers.Clear();

        public void RegisterSensorToKernelEvent(string eventName, Action<TraceEvent> handler) =>
            _handlers.Add(new KeyValuePair<string, Action<TraceEvent>>(eventName, handler));

        public void RegisterSensorToUserEvent(string eventProvider, string eventName, Action<TraceEvent> handler) =>
            _handlers.Add(new KeyValuePair<string, Action<TraceEvent>>(eventProvider + "/" + eventName, handler));
    }
}
