/*
 * Declares the signature for exception notifications that carry a sender and ExceptionEventArgs.
 */
using System;
using System_Exception = System.Exception;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    public delegate void ExceptionDelegate(Object sender, ExceptionEventArgs e);
}
