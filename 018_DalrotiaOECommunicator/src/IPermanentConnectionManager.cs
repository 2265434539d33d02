/*
 * Exposes one event that hands WebSocket4Net message arguments to subscribers.
 */
using System;
using WebSocket4Net;

namespace Dalrotia.OE.Communicator
{
	public interface IPermanentConnectionManager
	{
		event EventHandler<MessageReceivedEventArgs> MessageReceived;
	}
}
