/*
 * Blocks the caller until the wait handle is signalled or the timeout runs out, and turns a
 * missing response into a ResourceReadException with status RequestTimeout.
 */
using System;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.OE.WinCore.AcpMessageProvider
{
    /// <summary>
    /// A helper when the library user requires the names pipe server/client to wait for a response before continuing
    /// </summary>
    public static class SynchronizedRequestHelper
    {
        /// <summary>
        /// Performas the method to wait for the server/client response before continuing
        /// </summary>
        public static void WaitUntilResponseReceived(WaitHandle waitHandle, TimeSpan timeout, Request request)
        {
            // WaitOne returns false only when the timeout elapsed without a signal; a zero timeout
            // just tests the current state.
            if (!waitHandle.WaitOne(timeout))
            {
                // The handle is closed on both the timeout and the success path, so it is spent
                // after one call.
                waitHandle.Close();
                throw new ResourceReadException(HttpStatusCode.RequestTimeout,
                    new[]
                    {
                        new Error
                        {
                            Detail =
                                string.Format("No response for {0}{1} ({2}) received after timeout ({3}) elapsed.",
                                    request.Host, request.Path, request.Id, timeout),
                            Title = "No response received."
                        }
                    });
            }

            waitHandle.Close();
        }
    }
}
