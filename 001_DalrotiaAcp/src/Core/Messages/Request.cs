/*
 * Request messages and their factories. The Create overloads chain down to two object
 * initializers. The untyped one sets id, verb, host and path and accepts any payload object. The
 * resource and single-document overloads produce Request<T>. Requests read from the wire arrive
 * untyped with raw JSON as their payload; Request<T> and CollectionRequest<T> convert it once in
 * their copy constructor and give typed access to it.
 */
using Dalrotia.Acp.Messages.Enums;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp.Messages
{
    public class Request : Message
    {
        public Request()
        {
            Type = MessageType.Request;
        }

        public Request(Message message) : base(message)
        {
            Type = MessageType.Request;
        }

        public static Request Create(string httpMethod, string application, string path)
        {
            // NewId supplies the id. The four-argument overload lets a caller supply a known id
            // instead.
            return Create(NewId(), httpMethod, application, path);
        }

        public static Request Create(string id, string httpMethod, string application, string path)
        {
            return new Request { Id = id, Verb = httpMethod, Host = application, Path = path };
        }

        /// <summary>A request whose payload is any document (or its JSON) passed as it is.</summary>
        public static Request Create(string httpMethod, string application, string path, object payload)
        {
            var request = Create(httpMethod, application, path);
            request.Payload = payload;
            return request;
        }

        /// <summary>A request whose payload is a document of the given type, e.g. a collection document.</summary>
        public static Request Create<TPayload>(string httpMethod, string application, string path, TPayload payload)
        {
            // The cast to object sends the call to the untyped overload instead of back into this
            // generic one, so the result is always a plain Request.
            return Create(httpMethod, application, path, (object)payload);
        }

        public static Request<T> Create<T>(string httpMethod, string application, string path, Resource<T> data)
        {
            // Wraps the resource in a single-resource document and passes it to the overload
            // below.
            return Create(httpMethod, application, path, new SingleResourceDocument<T> { Data = data });
        }

        public static Request<T> Create<T>(string httpMethod, string application, string path, SingleResourceDocument<T> payload)
        {
            return new Request<T> { Id = NewId(), Verb = httpMethod, Host = application, Path = path, Payload = payload };
        }

        public static Request Clone(Request request)
        {
            return new Request(request) { Payload = ClonePayload(request.Payload) };
        }
    }
}

namespace Dalrotia.Acp.Messages.JsonApi
{
    public class Request<T> : Request
    {
        public Request()
        {
        }

        public Request(Message message) : base(message)
        {
            // A raw JSON payload or any document object is converted to SingleResourceDocument<T>
            // here.
            base.Payload = ConvertPayload<SingleResourceDocument<T>>(message?.Payload);
        }

        public new SingleResourceDocument<T> Payload
        {
            get { return base.Payload as SingleResourceDocument<T>; }
            set { base.Payload = value; }
        }

        public Resource<T> PayloadData
        {
            get { return Payload?.Data; }
        }

        public T PayloadDataAttributes
        {
            // Yields default(T), which is null for reference types, when there is no payload or no
            // resource, instead of throwing.
            get { return Payload?.Data == null ? default(T) : Payload.Data.Attributes; }
        }

        public static Request<T> ConvertFrom(Request request)
        {
            // Returns the request itself when it is already a Request<T>; otherwise it returns a
            // copy with its payload converted.
            return request as Request<T> ?? new Request<T>(request);
        }
    }

    /// <summary>A request whose payload is a collection document of T.</summary>
    public class CollectionRequest<T> : Request
    {
        public CollectionRequest()
        {
        }

        public CollectionRequest(Message message) : base(message)
        {
            // Converts the raw payload into a collection document of T.
            base.Payload = ConvertPayload<CollectionResourceDocument<T>>(message?.Payload);
        }

        public new CollectionResourceDocument<T> Payload
        {
            get { return base.Payload as CollectionResourceDocument<T>; }
            set { base.Payload = value; }
        }

        public static CollectionRequest<T> ConvertFrom(Request request)
        {
            // Reuses a request that is already typed. A null request gives null.
            return request == null ? null : request as CollectionRequest<T> ?? new CollectionRequest<T>(request);
        }
    }
}
