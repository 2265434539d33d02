/*
 * Adapts System.Diagnostics tracing to the LoggerFacade loggers. Each TraceEvent call is sent to a
 * logger cached per trace source name, at a level mapped from the event type. Plain Write and
 * WriteLine throw NotSupportedException, so the listener only serves output that arrives through
 * this TraceEvent overload.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// For supporting System.Diagnostics style of logging via foundation's logger type
    /// </summary>
    public class NlogLoggerProxyTraceListener : TraceListener
    {
        /// <summary>
        /// Keyed by trace source name; entries are never removed, so one logger lives per source
        /// for the listener's lifetime.
        /// </summary>
        private readonly Dictionary<string, ILogger> loggers = new Dictionary<string, ILogger>();
        private readonly object syncRoot = new object();

        public override void Write(string message)
        {
            throw new System.NotSupportedException(@"Write method is not supported by NlogLoggerProxyTraceListener");
        }

        public override void WriteLine(string message)
        {
            throw new System.NotSupportedException(@"WriteLine method is not supported by NlogLoggerProxyTraceListener");
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            ILogger logger = GetLogger(source);

            // Critical maps to Fatal and Verbose to Debug; the activity types Start, Stop,
            // Suspend, Resume and Transfer, and any other value, go to Trace.
            switch (eventType)
            {
                case TraceEventType.Information:
                    logger.Info(message);
                    break;
                case TraceEventType.Warning:
                    logger.Warn(message);
                    break;
                case TraceEventType.Error:
                    logger.Error(message);
                    break;

                case TraceEventType.Critical:
                    logger.Fatal(message);
                    break;
                case TraceEventType.Verbose:
                    logger.Debug(message);
                    break;

                // treat all unrecognized values as TRACE
                case TraceEventType.Resume:
                case TraceEventType.Start:
                case TraceEventType.Stop:
                case TraceEventType.Suspend:
                case TraceEventType.Transfer:
                default:
                    logger.Trace(message);
                    break;
            }
        }

        /// <summary>
        /// Returns the cached logger when present; otherwise it creates one under syncRoot and
        /// rechecks inside the lock, so two threads asking for a new source add it only once.
        /// </summary>
        private ILogger GetLogger(string source)
        {
            if (loggers.ContainsKey(source))
            {
                return loggers[source];
            }

            lock (syncRoot)
            {
                if (!loggers.ContainsKey(source))
                {
                    loggers.Add(source, LoggerFacade.GetLogger(source));
                }
            }

            return loggers[source];
        }
    }
}
