/*
 * Creates a new PermanentConnectionWebsocket for the given URI on every call, returned as
 * ISocketChannel.
 */
using System;
using System.ComponentModel.Composition;

namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IPermanentConnectionFactory))]
    public class PermanentConnectionFactory : IPermanentConnectionFactory
    {
        public ISocketChannel Create(Uri uri)
        {
            return new PermanentConnectionWebsocket(uri);
        }
    }
}
