using System;
using System.Net;
using Dalrotia.Acp.Messages.Enums;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Serializer;

namespace Dalrotia.Acp.Messages
{
    /// <summary>The verbs of ACP requests and notifications.</summary>
    public static class Method
    {
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";
    }

    /// <summary>
    /// One ACP message. A request names verb, host and path; its response carries the same id and a
    /// status; a notification names verb, path and sender. The payload is a JSON:API document, or
    /// the raw JSON text of one when the message came over a wire.
    /// </summary>
    public class Message
    {
        static Message()
        {
            AcpMessageSerializer.Instance.GetHashCode();
        }

        public Message()
        {
            Headers = new Headers();
        }

        public Message(Message message) : this()
        {
            if (message == null) return;
            Acp = message.Acp;
            Id = message.Id;
            Type = message.Type;
            Verb = message.Verb;
            Host = message.Host;
            Path = message.Path;
            Sender = message.Sender;
            StatusCode = message.StatusCode;
            Headers = new Headers(message.Headers);
            Payload = message.Payload;
        }

        /// <summary>The protocol version a message names, e.g. "1.0" (null when it names none).</summary>
        public string Acp { get; set; }

        public string Id { get; set; }

        public MessageType Type { get; set; }

        public string Verb { get; set; }

        public string Host { get; set; }

        public string Path { get; set; }

        public string Sender { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public Headers Headers { get; set; }

        public object Payload { get; set; }

        public ResourceLocation ResourceLocation
        {
            get { return new ResourceLocation(IsNotification() ? Sender : Host, Path); }
        }

        public bool IsRequest() => Type == MessageType.Request;

        public bool IsResponse() => Type == MessageType.Response;

        public bool IsNotification() => Type == MessageType.Notification;

        /// <summary>The single resource of <paramref name="message"/>'s payload, read as type T.</summary>
        public Resource<T> GetPayloadData<T>(Message message)
        {
            return ConvertPayload<SingleResourceDocument<T>>(message?.Payload)?.Data;
        }

        public static TMessage FromJson<TMessage>(string json) where TMessage : Message
        {
            return AcpMessageSerializer.Instance.DeserializeFromJson(json) as TMessage;
        }

        public string ToJson()
        {
            return AcpMessageSerializer.Instance.SerializeToJson(this);
        }

        public override string ToString()
        {
            return ToJson();
        }

        /// <summary>
        /// Reads a payload as document type TDocument: kept as it is when it already has that type,
        /// otherwise read from its JSON text.
        /// </summary>
        public static TDocument ConvertPayload<TDocument>(object payload)
        {
            return PayloadSerializer.Convert<TDocument>(payload);
        }

        /// <summary>A copy of a payload that shares nothing with it (its JSON text).</summary>
        internal static object ClonePayload(object payload)
        {
            return payload == null || payload is string ? payload : PayloadSerializer.ToJson(payload);
        }

        internal static string NewId()
        {
            return Guid.NewGuid().ToString();
        }
    }
}

namespace Dalrotia.Acp.Messages.Enums
{
    public enum MessageType
    {
        Request,
        Response,
        Notification
    }
}
