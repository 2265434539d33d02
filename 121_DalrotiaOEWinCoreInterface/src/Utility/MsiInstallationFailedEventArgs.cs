/*
 * Carries the cause of a failed installation as an Exception.
 */
namespace Dalrotia.OE.WinCore.Interface.Utility
{
    using System;

    public class MsiInstallationFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps the message in a new Exception so both constructors fill the same property.
        /// </summary>
        public MsiInstallationFailedEventArgs(string errorMessage)
            : this(new Exception(errorMessage))
        {
        }

        public MsiInstallationFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; set; }
    }
}
