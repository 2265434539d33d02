// The IExceptionService implementation that Module registers (declared nowhere in the first commit),
// and the four texts the release exception window shows.
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using System_Exception = System.Exception;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    /// <summary>Logs each exception and passes it to the OnException listeners (the exception window), unless silent.</summary>
    public class ExceptionService : IExceptionService
    {
        private readonly Queue<System_Exception> _unhandled = new Queue<System_Exception>();

        public event ExceptionHandler OnException;

        public void HandleException(System_Exception exception, bool silent = false)
        {
            Log.Error(LogModule.EXCEPTION, exception.GetType().Name + ": " + exception.Message);
            if (!silent) OnException?.Invoke(exception, exception.Message);
        }

        public void HandleException(object sender, DispatcherUnhandledExceptionEventArgs args, bool handled = true, bool silent = false)
        {
            args.Handled = handled;
            HandleException(args.Exception, silent);
        }

        public void HandleException(bool silent = false, params string[] messages)
        {
            var message = string.Join(Environment.NewLine, messages);
            Log.Error(LogModule.EXCEPTION, message);
            if (!silent) OnException?.Invoke(null, message);
        }

        public void RegisterUnhandledException(System_Exception ex)
        {
            lock (_unhandled) _unhandled.Enqueue(ex);
        }

        /// <summary>Handles the exceptions registered before a listener was there.</summary>
        public void ResolveUnhandledExceptions()
        {
            while (true)
            {
                System_Exception ex;
                lock (_unhandled)
                {
                    if (_unhandled.Count == 0) return;
                    ex = _unhandled.Dequeue();
                }
                HandleException(ex);
            }
        }
    }
}
