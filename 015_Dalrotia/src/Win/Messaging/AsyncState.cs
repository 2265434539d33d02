/*
 * Pairs a pipe stream with a byte array so both travel together as one value.
 */
using System.IO.Pipes;

namespace Dalrotia.Win.Messaging
{
    /// <summary>
    /// Copies of this struct still point at the same stream and array.
    /// </summary>
    internal struct AsyncState
    {
        public AsyncState(PipeStream server, byte[] len)
        {
            Server = server;
            Len = len;
        }

        public PipeStream Server;
        public byte[] Len;
    }
}
