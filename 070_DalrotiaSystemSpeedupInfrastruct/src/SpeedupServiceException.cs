/*
 * Exception type that carries a message and, optionally, the exception that caused it.
 */
using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface
{
    public class SpeedupServiceException : Exception
    {
        /// <summary>
        /// When innerException is omitted it stays null, so InnerException on the result is null.
        /// </summary>
        public SpeedupServiceException(string message, Exception innerException = null)
            : base(message, innerException)
        { }
    }
}
