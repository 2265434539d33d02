/*
 * Wraps one exception in event arguments for ExceptionDelegate handlers; the exception stays
 * replaceable through its public setter.
 */
using System_Exception = System.Exception;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    public class ExceptionEventArgs : System.EventArgs
    {
        #region public properties

        public ExceptionEventArgs(System_Exception exception)
        {
            this.Exception = exception;
        }

        public System_Exception Exception { get; set; }

        #endregion
    }
}
