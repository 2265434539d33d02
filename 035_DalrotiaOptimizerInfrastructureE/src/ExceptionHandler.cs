/*
 * Declares the signature of IExceptionService.OnException, which passes the exception plus a
 * message text.
 */
using System;
using System_Exception = System.Exception;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    public delegate void ExceptionHandler(System_Exception exception, String message);
}
