// The blocking ACP requester the service host, tray and UI call (first commit lacks it).
using System;
using System.Linq;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.OE.WinCore.AcpMessageProvider
{
    public interface ISynchronizedAcpRequester
    {
        /// <summary>The resource of the answer; a failed answer raises ResourceReadException.</summary>
        Resource<T> Request<T>(Request request);

        Response<T> Request<T>(Request<T> request);

        CollectionResponse<T> RequestCollection<T>(Request request, TimeSpan? timeout = null);
    }

    /// <summary>Sends a request through the broker and waits for its answer; no answer in time raises ResourceReadException (408).</summary>
    [System.ComponentModel.Composition.Export(typeof(ISynchronizedAcpRequester))]
    public class SynchronizedAcpRequester : ISynchronizedAcpRequester
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);
        private readonly IAcpMessageBroker messageBroker;

        [System.ComponentModel.Composition.ImportingConstructor]
        public SynchronizedAcpRequester(IAcpMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
        }

        public Resource<T> Request<T>(Request request)
        {
            var response = Response<T>.ConvertFrom(Send(request, DefaultTimeout));
            if (!response.StatusCode.IsSuccess())
            {
                throw new ResourceReadException(response.StatusCode, response.Payload?.Errors?.ToArray() ?? new Error[0]);
            }

            return response.Payload?.Data;
        }

        public Response<T> Request<T>(Request<T> request)
        {
            return Response<T>.ConvertFrom(Send(request, DefaultTimeout));
        }

        public CollectionResponse<T> RequestCollection<T>(Request request, TimeSpan? timeout = null)
        {
            return CollectionResponse<T>.ConvertFrom(Send(request, timeout ?? DefaultTimeout));
        }

        private Response Send(Request request, TimeSpan timeout)
        {
            Response received = null;
            var answered = new ManualResetEvent(false);
            messageBroker.DispatchRequest(request, response =>
            {
                received = response;
                try
                {
                    answered.Set();
                }
                catch (ObjectDisposedException)
                {
                    // The answer came after the wait had timed out.
                }
            });
            SynchronizedRequestHelper.WaitUntilResponseReceived(answered, timeout, request);
            return received;
        }
    }
}
