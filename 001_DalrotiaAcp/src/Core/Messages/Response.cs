/*
 * Response messages and their factories. The factories take the id from the caller instead of
 * generating one. The Create overloads chain from bare attributes to a resource and then to a
 * single-resource document, ending in Response<T>. CreateCollection builds CollectionResponse<T>
 * from a document or a sequence of resources, and CreateError wraps errors in an ErrorDocument.
 * Typed responses convert a raw wire payload once in their copy constructor, and ConvertFrom
 * reuses a response that is already typed. ErrorDocument adds only a DataContract attribute to
 * Document.
 */
using Dalrotia.Acp.Messages.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp.Messages
{
    public class Response : Message
    {
        public Response()
        {
            Type = MessageType.Response;
        }

        public Response(Message message) : base(message)
        {
            Type = MessageType.Response;
        }

        public static Response Create(string id, HttpStatusCode statusCode)
        {
            // A response with no payload; serialization still writes its status.
            return new Response { Id = id, StatusCode = statusCode };
        }

        public static Response Create(string id, HttpStatusCode statusCode, object payload)
        {
            return new Response { Id = id, StatusCode = statusCode, Payload = payload };
        }

        /// <summary>An error response whose payload lists the errors.</summary>
        public static Response CreateError(string id, HttpStatusCode statusCode, IEnumerable<Error> errors)
        {
            // A null errors sequence gives a document whose Errors is null. The status is taken as
            // given, so a success code can be paired with errors.
            return new Response { Id = id, StatusCode = statusCode, Payload = new ErrorDocument { Errors = errors?.ToList() } };
        }

        public static Response<T> Create<T>(string id, HttpStatusCode statusCode, T attributes)
        {
            // The resource gets no id, and its type comes from GetAcpTypeName; for example,
            // attributes of type UserProfile give "userProfile" unless a DataContract name is set.
            return Create(id, statusCode, attributes, null, typeof(T).GetAcpTypeName());
        }

        public static Response<T> Create<T>(string id, HttpStatusCode statusCode, T attributes, string resourceId, string type)
        {
            // Wraps the attributes in a resource and continues down the chain to the document
            // overload.
            return Create(id, statusCode, new Resource<T> { Id = resourceId, Type = type, Attributes = attributes });
        }

        public static Response<T> Create<T>(string id, HttpStatusCode statusCode, Resource<T> data)
        {
            return Create(id, statusCode, new SingleResourceDocument<T> { Data = data });
        }

        public static Response<T> Create<T>(string id, HttpStatusCode statusCode, SingleResourceDocument<T> payload)
        {
            return new Response<T> { Id = id, StatusCode = statusCode, Payload = payload };
        }

        public static CollectionResponse<T> CreateCollection<T>(string id, HttpStatusCode statusCode, CollectionResourceDocument<T> payload)
        {
            return new CollectionResponse<T> { Id = id, StatusCode = statusCode, Payload = payload };
        }

        public static CollectionResponse<T> CreateCollection<T>(string id, HttpStatusCode statusCode, IEnumerable<Resource<T>> data)
        {
            // A null sequence gives a document whose Data is null, not an empty list.
            return CreateCollection(id, statusCode, new CollectionResourceDocument<T> { Data = data?.ToList() });
        }

        public static Response Clone(Response response)
        {
            // Any payload set by the copy constructor is replaced with ClonePayload's result for
            // the source payload.
            return new Response(response) { Payload = ClonePayload(response.Payload) };
        }
    }
}

namespace Dalrotia.Acp.Messages.JsonApi
{
    public class Response<T> : Response
    {
        public Response()
        {
        }

        public Response(Message message) : base(message)
        {
            // A raw JSON payload or any document object is converted to SingleResourceDocument<T>
            // here.
            base.Payload = ConvertPayload<SingleResourceDocument<T>>(message?.Payload);
        }

        public new SingleResourceDocument<T> Payload
        {
            // A stored payload of another document type, such as an ErrorDocument from a failed
            // call, reads as null here.
            get { return base.Payload as SingleResourceDocument<T>; }
            set { base.Payload = value; }
        }

        public static Response<T> ConvertFrom(Response response)
        {
            // Reuses a response that is already typed; otherwise it copies and converts. A null
            // response gives null.
            return response == null ? null : response as Response<T> ?? new Response<T>(response);
        }
    }

    public class CollectionResponse<T> : Response
    {
        public CollectionResponse()
        {
        }

        public CollectionResponse(Message message) : base(message)
        {
            // Converts the raw payload into a collection document of T.
            base.Payload = ConvertPayload<CollectionResourceDocument<T>>(message?.Payload);
        }

        public new CollectionResourceDocument<T> Payload
        {
            get { return base.Payload as CollectionResourceDocument<T>; }
            set { base.Payload = value; }
        }

        public static CollectionResponse<T> ConvertFrom(Response response)
        {
            // Reuses a response that is already typed. A null response gives null.
            return response == null ? null : response as CollectionResponse<T> ?? new CollectionResponse<T>(response);
        }
    }
}

namespace Dalrotia.Acp.Messages
{
    /// <summary>A document that carries only errors.</summary>
    [System.Runtime.Serialization.DataContract]
    public class ErrorDocument : Document
    {
    }
}
