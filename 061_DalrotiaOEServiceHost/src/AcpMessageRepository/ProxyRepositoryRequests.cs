// The request half of the partial ProxyRepository (its other part is not in the first commit),
// written from the helpers the first part provides.
using Dalrotia.Acp.Messages;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public abstract partial class ProxyRepository
    {
        /// <summary>
        /// Answers from the cache when it can; otherwise the request waits with the others for the same location and
        /// only the first of them is forwarded to the original resource.
        /// </summary>
        private void HandleRequest(Request request)
        {
            if (HandleRequestFromCache(request, messageBroker.HandleResponse))
            {
                return;
            }

            bool forward;
            lock (pendingRequests)
            {
                forward = !SameRequestInPending(request);
                pendingRequests.Add(request);
            }

            if (forward)
            {
                ForwardRequestToOriginalSource(request, messageBroker.HandleResponse);
            }
        }
    }
}
