/*
 * Logger<T> labels each message with a level string and its Name, then hands it to
 * LogWriter.Write, which adds a timestamp and thread id and appends a line to the shared temp log
 * under a lock. The exception overloads append the exception's text after the message.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Logging
{
    using DryIocAttributes;

    [ExportEx(typeof(ILogger<>))]
    public class Logger<T> : ILogger<T>
    {
        public Logger()
        {
            // Name defaults to the short type name, so Logger<OrderService> writes
            // "[OrderService]"; setting Name later changes only subsequent entries.
            Name = typeof(T).Name;
        }

        public string Name { get; set; }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Error(System.Exception exception, string message)
        {
            // The exception's ToString, with its stack trace, lands on the same log entry as the
            // message.
            Write("ERROR", $"{message} Exception: {exception}");
        }

        public void Fatal(string message)
        {
            Write("FATAL", message);
        }

        public void Fatal(System.Exception exception, string message)
        {
            Write("FATAL", $"{message} Exception: {exception}");
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Trace(string message)
        {
            Write("TRACE", message);
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void Warn(System.Exception exception, string message)
        {
            Write("WARN", $"{message} Exception: {exception}");
        }

        private void Write(string level, string message)
        {
            LogWriter.Write(Name, level, message);
        }
    }
}
