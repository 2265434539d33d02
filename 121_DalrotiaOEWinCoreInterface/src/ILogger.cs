/*
 * Named logger contract with six levels, Trace through Fatal. Each level has a plain overload and
 * one that takes a session id first, Error also has overloads that take an exception, and every
 * message takes params arguments.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface ILogger
    {
        string Name { get; }

        void Trace(string message, params object[] args);
        /// <summary>
        /// The overloads differ only by a leading int, so Info(3, "msg") logs for session 3, while
        /// Info("msg", 3) passes 3 as a message argument.
        /// </summary>
        void Trace(int sessionId, string message, params object[] args);

        void Debug(string message, params object[] args);
        void Debug(int sessionId, string message, params object[] args);

        void Info(string message, params object[] args);
        void Info(int sessionId, string message, params object[] args);

        void Warn(string message, params object[] args);
        void Warn(int sessionId, string message, params object[] args);

        void Error(string message, params object[] args);
        void Error(int sessionId, string message, params object[] args);

        /// <summary>
        /// The exception comes before the message, so Error(ex, "msg") binds here rather than to
        /// Error(string, params object[]).
        /// </summary>
        void Error(Exception exception, string message, params object[] args);
        void Error(int sessionId, Exception exception, string message, params object[] args);

        void Fatal(string message, params object[] args);
        void Fatal(int sessionId, string message, params object[] args);
    }
}
