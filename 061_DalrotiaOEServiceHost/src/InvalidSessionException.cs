/*
 * Serializable exception with only a parameterless constructor, carrying no message or data.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    [Serializable]
    public class InvalidSessionException : Exception
    {
        public InvalidSessionException()
        {
            
        }
    }
}
