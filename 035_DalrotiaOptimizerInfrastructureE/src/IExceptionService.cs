/*
 * Contract for the central exception service. Its overloads accept an exception, a dispatcher
 * unhandled-exception event or plain messages, each optionally silent, and OnException lets view
 * models react to handled exceptions.
 */
using System.Windows.Threading;
using System_Exception = System.Exception;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    public interface IExceptionService
    {
        void HandleException(System_Exception exception, bool silent = false);



        void HandleException(object sender, DispatcherUnhandledExceptionEventArgs args, bool handled = true, bool silent = false);
        event ExceptionHandler OnException;


        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="silent">if set to <c>true</c> [silent].</param>
        /// <param name="messages">The messages.</param>
        void HandleException(bool silent = false, params string[] messages);

        void RegisterUnhandledException(System_Exception ex);

        void ResolveUnhandledExceptions();
    }
}
