/*
 * Callback signatures for passing incoming requests, responses and notifications to code, either
 * untyped or already converted to a typed single-resource or collection message.
 */
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp
{
    public delegate void RequestHandler(Request request);

    public delegate void CollectionRequestHandler<T>(CollectionRequest<T> request);

    public delegate void ResponseHandler(Response response);

    public delegate void ResponseHandler<T>(Response<T> response);

    public delegate void CollectionResponseHandler<T>(CollectionResponse<T> response);

    public delegate void NotificationHandler(Notification notification);

    public delegate void NotificationHandler<T>(Notification<T> notification);
}
