/*
 * Contract for every log destination; the exception argument is optional.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Logging
{
    public interface ILoggerSink
    {
        void Write(string name, LogLevel level, string message, Exception exception = null);
    }
}
