/*
 * Exception whose message names the generic type argument T as unsupported.
 */
using System;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    [Serializable]
    public class InvalidTypeException<T> : Exception
    {
        public InvalidTypeException() : base("Type " + typeof(T) + " is not supported.")
        {
        }
    }
}
