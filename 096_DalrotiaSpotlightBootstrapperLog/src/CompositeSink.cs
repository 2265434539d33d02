/*
 * Fans one log message out to a chain of sinks kept as a singly linked list. With appends under a
 * lock by walking to the tail, while Write walks from the head without locking and calls each link
 * in turn, so sinks receive messages in the order they were attached. Each link swallows its own
 * sink's exceptions, so one failing sink does not stop later sinks from receiving the message.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Logging
{
    /// <summary>
    /// Forwards every written message to all attached sinks in the order they were attached.
    /// </summary>
    public class CompositeSink : ILoggerSink
    {
        private readonly object _locker = new object();

        /// <summary>
        /// First link of the chain; it stays null until the first With call, and until then Write
        /// does nothing.
        /// </summary>
        private Sink _head;

        /// <summary>
        /// Attaches an additional <paramref name="sink"/> to write to.
        /// </summary>
        /// <param name="sink"></param>
        public CompositeSink With(ILoggerSink sink)
        {
            lock (_locker)
            {
                if (_head == null)
                {
                    _head = new Sink(sink);
                    return this;
                }
                var head = _head;
                while (head.Next != null)
                {
                    head = head.Next;
                }
                // The loop stops at the link whose Next is null, so Attach finds no existing link
                // and does not throw.
                head.Attach(sink);
            }
            return this;
        }

        public void Write(string name, LogLevel level, string message, Exception exception)
        {
            var sink = _head;
            while (sink != null)
            {
                sink.Write(name, level, message, exception);
                sink = sink.Next;
            }
        }

        private class Sink : ILoggerSink
        {
            private readonly ILoggerSink _sink;

            private Sink _next;

            public Sink(ILoggerSink sink)
            {
                _sink = sink;
            }

            public Sink Next
            {
                get { return _next; }
            }

            public void Attach(ILoggerSink next)
            {
                if (System.Threading.Interlocked.CompareExchange(ref _next, new Sink(next), null) != null)
                {
                    throw new InvalidOperationException("Next sink has already been attached");
                }
            }

            public void Write(string name, LogLevel level, string message, Exception exception)
            {
                try
                {
                    _sink.Write(name, level, message, exception);
                }
                catch
                {
                }
            }
        }
    }
}
