/*
 * This is a minimal logging layer: ILogger gives leveled messages with optional exceptions, and
 * LoggerFacade hands out named loggers that format each message and write one line to
 * System.Diagnostics.Trace. Where the trace output ends up depends on the trace listeners
 * configured for the process.
 */
using System;
using System.Diagnostics;

namespace Dalrotia.Common.Mixpanel.Logging
{
    public interface ILogger
    {
        string Name { get; }
        void Debug(string message, params object[] args);
        void Info(string message, params object[] args);
        void Warn(string message, params object[] args);
        void Warn(Exception exception, string message, params object[] args);
        void Error(string message, params object[] args);
        void Error(Exception exception, string message, params object[] args);
        void Fatal(string message, params object[] args);
        void Fatal(Exception exception, string message, params object[] args);
    }

    /// <summary>Default loggers: named loggers that write to System.Diagnostics.Trace.</summary>
    public static class LoggerFacade
    {
        /// <summary>
        /// A new logger is created on every call; loggers with the same name share nothing but the
        /// name.
        /// </summary>
        public static ILogger GetLogger(string name) => new TraceLogger(name);

        private sealed class TraceLogger : ILogger
        {
            public TraceLogger(string name) { Name = name; }
            public string Name { get; }
            public void Debug(string message, params object[] args) => Write("DEBUG", null, message, args);
            public void Info(string message, params object[] args) => Write("INFO", null, message, args);
            public void Warn(string message, params object[] args) => Write("WARN", null, message, args);
            public void Warn(Exception exception, string message, params object[] args) => Write("WARN", exception, message, args);
            public void Error(string message, params object[] args) => Write("ERROR", null, message, args);
            public void Error(Exception exception, string message, params object[] args) => Write("ERROR", exception, message, args);
            public void Fatal(string message, params object[] args) => Write("FATAL", null, message, args);
            public void Fatal(Exception exception, string message, params object[] args) => Write("FATAL", exception, message, args);

            private void Write(string level, Exception exception, string message, object[] args)
            {
                // string.Format runs only when args are given. A message such as "{x}" with no
                // args is written as is instead of throwing FormatException on its braces.
                var text = args == null || args.Length == 0 ? message : string.Format(message, args);
                // The exception is appended in its ToString form, stack trace included, after a
                // space, giving lines like "ERROR name: text".
                Trace.WriteLine($"{level} {Name}: {text}{(exception == null ? "" : " " + exception)}");
            }
        }
    }
}
