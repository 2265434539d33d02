// The logger factory all OE parts call (first commit lacks it); NLog does the logging.
using System;
using System.Diagnostics;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    public static class LoggerFacade
    {
        /// <summary>
        /// Each call wraps the NLog logger of that name in a new wrapper.
        /// </summary>
        public static ILogger GetLogger(string name)
        {
            return new NLogLogger(NLog.LogManager.GetLogger(name));
        }

        /// <summary>A logger named after the class of the calling method.</summary>
        public static ILogger GetCurrentClassLogger()
        {
            // Frame 1 is the method that called this one, and its declaring type names the logger;
            // the fixed name is used when no method or type is found.
            var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return GetLogger(type?.FullName ?? "Dalrotia.OE");
        }

        private sealed class NLogLogger : ILogger
        {
            private readonly NLog.Logger logger;

            public NLogLogger(NLog.Logger logger)
            {
                this.logger = logger;
            }

            public string Name => logger.Name;

            /// <summary>
            /// Every overload goes through Log; the session id overloads add the id as an event
            /// property, not into the text.
            /// </summary>
            public void Trace(string message, params object[] args) => Log(NLog.LogLevel.Trace, null, null, message, args);
            public void Trace(int sessionId, string message, params object[] args) => Log(NLog.LogLevel.Trace, sessionId, null, message, args);
            public void Debug(string message, params object[] args) => Log(NLog.LogLevel.Debug, null, null, message, args);
            public void Debug(int sessionId, string message, params object[] args) => Log(NLog.LogLevel.Debug, sessionId, null, message, args);
            public void Info(string message, params object[] args) => Log(NLog.LogLevel.Info, null, null, message, args);
            public void Info(int sessionId, string message, params object[] args) => Log(NLog.LogLevel.Info, sessionId, null, message, args);
            public void Warn(string message, params object[] args) => Log(NLog.LogLevel.Warn, null, null, message, args);
            public void Warn(int sessionId, string message, params object[] args) => Log(NLog.LogLevel.Warn, sessionId, null, message, args);
            public void Error(string message, params object[] args) => Log(NLog.LogLevel.Error, null, null, message, args);
            public void Error(int sessionId, string message, params object[] args) => Log(NLog.LogLevel.Error, sessionId, null, message, args);
            public void Error(Exception exception, string message, params object[] args) => Log(NLog.LogLevel.Error, null, exception, message, args);
            public void Error(int sessionId, Exception exception, string message, params object[] args) => Log(NLog.LogLevel.Error, sessionId, exception, message, args);
            public void Fatal(string message, params object[] args) => Log(NLog.LogLevel.Fatal, null, null, message, args);
            public void Fatal(int sessionId, string message, params object[] args) => Log(NLog.LogLevel.Fatal, sessionId, null, message, args);

            private void Log(NLog.LogLevel level, int? sessionId, Exception exception, string message, object[] args)
            {
                // Checked first, so the message is not formatted for disabled levels.
                if (!logger.IsEnabled(level))
                    return;
                // Without args the message is used as it is, so braces in it are not read as
                // placeholders. With args, string.Format throws FormatException when the message
                // refers to more args than were given. Example: ("Started {0}", "x") gives
                // "Started x".
                var text = args == null || args.Length == 0 ? message : string.Format(message, args);
                var info = new NLog.LogEventInfo(level, logger.Name, text) { Exception = exception };
                if (sessionId.HasValue)
                    info.Properties["sessionId"] = sessionId.Value;
                logger.Log(info);
            }
        }
    }
}
