/*
 * Per-request slot in MessageCoordinator's queue: the reader loop stores the reply text and sets
 * the event that the sending thread waits on.
 */
using System;
using System.Threading;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
	public partial class MessageCoordinator
	{
		protected class ResponseWatch : IDisposable
		{
			public ManualResetEvent Received = new ManualResetEvent(initialState: false);

			public string Response = string.Empty;

			public void Dispose()
			{
				Received.Dispose();
			}
		}
	}
}
