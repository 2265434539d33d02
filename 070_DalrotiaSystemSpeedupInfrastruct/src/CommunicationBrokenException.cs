/*
 * An IOException subtype that marks broken communication and keeps the causing IOException as its
 * inner exception.
 */
using System.IO;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface
{
    public class CommunicationBrokenException : IOException
    {
        public CommunicationBrokenException(string message, IOException baseException) : base(message, baseException)
        {}
    }
}
