// The first commit uses these logging types but does not declare them.
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Logging
{
    /// <summary>
    /// The values run from 0 to 5 in rising severity.
    /// </summary>
    public enum LogLevel { Trace, Debug, Info, Warn, Error, Fatal }

    public interface ILogger
    {
        void Trace(string message);
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Warn(Exception exception, string message);
        void Error(string message);
        void Error(Exception exception, string message);
        void Fatal(string message);
        void Fatal(Exception exception, string message);
    }

    /// <summary>
    /// Adds no members; it lets a container give each type T its own logger.
    /// </summary>
    public interface ILogger<T> : ILogger { }

    /// <summary>Writes each message with its level to a sink under the logger's name.</summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// Logger never filters by level, so every call reaches the sink.
        /// </summary>
        private readonly ILoggerSink _sink;
        private readonly string _name;

        public Logger(ILoggerSink sink, string name)
        {
            _sink = sink;
            _name = name;
        }

        /// <summary>
        /// Copies the sink and name from another logger, so a derived logger writes through the
        /// same sink under the same name.
        /// </summary>
        protected Logger(Logger other) : this(other._sink, other._name) { }

        public void Trace(string message) => _sink.Write(_name, LogLevel.Trace, message);
        public void Debug(string message) => _sink.Write(_name, LogLevel.Debug, message);
        public void Info(string message) => _sink.Write(_name, LogLevel.Info, message);
        public void Warn(string message) => _sink.Write(_name, LogLevel.Warn, message);
        /// <summary>
        /// The exception overloads pass the exception as a further argument to Write; the other
        /// overloads leave it out.
        /// </summary>
        public void Warn(Exception exception, string message) => _sink.Write(_name, LogLevel.Warn, message, exception);
        public void Error(string message) => _sink.Write(_name, LogLevel.Error, message);
        public void Error(Exception exception, string message) => _sink.Write(_name, LogLevel.Error, message, exception);
        public void Fatal(string message) => _sink.Write(_name, LogLevel.Fatal, message);
        public void Fatal(Exception exception, string message) => _sink.Write(_name, LogLevel.Fatal, message, exception);
    }

    /// <summary>An <see cref="ILogger{T}"/> over the shared sink chain of <see cref="LoggerFactory"/>.</summary>
    public class TypedLogger<T> : Logger, ILogger<T>
    {
        /// <summary>
        /// Parameterless, so a container can construct it. It takes the factory's logger for T and
        /// copies that logger's sink and name. The cast throws InvalidCastException if the factory
        /// returns any ILogger that is not a Logger.
        /// </summary>
        public TypedLogger() : base((Logger)LoggerFactory.GetLogger<T>()) { }
    }
}
