/*
 * Notification messages, built by the factories with a fresh id and no host. An untyped
 * Notification holds any payload, while Notification<T> and CollectionNotification<T> expose it as
 * a single-resource or collection document of T. A notification read from the wire starts untyped
 * with raw JSON as its payload. ConvertFrom turns it into the typed form, and the constructor
 * converts the payload once. The last three classes are empty subclasses that only add a
 * DataContract attribute to the JSON:API types.
 */
using Dalrotia.Acp.Messages.Enums;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp.Messages
{
    public class Notification : Message
    {
        public Notification()
        {
            Type = MessageType.Notification;
        }

        public Notification(Message message) : base(message)
        {
            // The type is set after the base copy, so a notification built from any message is
            // always marked as a notification.
            Type = MessageType.Notification;
        }

        public static Notification Create(string verb, string path, string sender, object payload)
        {
            return new Notification { Id = NewId(), Verb = verb, Path = path, Sender = sender, Payload = payload };
        }

        public static Notification<T> Create<T>(string verb, string path, string sender, SingleResourceDocument<T> payload)
        {
            return new Notification<T> { Id = NewId(), Verb = verb, Path = path, Sender = sender, Payload = payload };
        }

        public static CollectionNotification<T> CreateCollection<T>(string verb, string path, string sender, CollectionResourceDocument<T> payload)
        {
            return new CollectionNotification<T> { Id = NewId(), Verb = verb, Path = path, Sender = sender, Payload = payload };
        }

        public static CollectionNotification<T> CreateCollection<T>(string verb, string path, string sender, IEnumerable<Resource<T>> data)
        {
            // A null sequence gives a document whose Data is null, not an empty list.
            return CreateCollection(verb, path, sender, new CollectionResourceDocument<T> { Data = data?.ToList() });
        }

        public static Notification Clone(Notification notification)
        {
            // Any payload set by the copy constructor is replaced with ClonePayload's result for
            // the source payload.
            return new Notification(notification) { Payload = ClonePayload(notification.Payload) };
        }
    }
}

namespace Dalrotia.Acp.Messages.JsonApi
{
    public class Notification<T> : Notification
    {
        public Notification()
        {
        }

        public Notification(Message message) : base(message)
        {
            // The raw payload, either JSON text or an existing object, is converted to
            // SingleResourceDocument<T> here, once per conversion.
            base.Payload = ConvertPayload<SingleResourceDocument<T>>(message?.Payload);
        }

        public new SingleResourceDocument<T> Payload
        {
            // The as-cast makes a stored payload of another document type read as null instead of
            // throwing.
            get { return base.Payload as SingleResourceDocument<T>; }
            set { base.Payload = value; }
        }

        public static Notification<T> ConvertFrom(Notification notification)
        {
            // A notification that is already typed is returned as it is, so its payload is not
            // converted again. A null notification gives null.
            return notification == null ? null : notification as Notification<T> ?? new Notification<T>(notification);
        }
    }

    public class CollectionNotification<T> : Notification
    {
        public CollectionNotification()
        {
        }

        public CollectionNotification(Message message) : base(message)
        {
            // Same conversion as Notification<T>, but into a collection document.
            base.Payload = ConvertPayload<CollectionResourceDocument<T>>(message?.Payload);
        }

        public new CollectionResourceDocument<T> Payload
        {
            get { return base.Payload as CollectionResourceDocument<T>; }
            set { base.Payload = value; }
        }

        public static CollectionNotification<T> ConvertFrom(Notification notification)
        {
            // Reuses a notification that is already typed; otherwise it copies and converts. A
            // null notification gives null.
            return notification == null ? null : notification as CollectionNotification<T> ?? new CollectionNotification<T>(notification);
        }
    }
}

namespace Dalrotia.Acp.Messages
{
    /// <summary>One resource of an ACP message (the older name of a JSON:API resource).</summary>
    [System.Runtime.Serialization.DataContract]
    public class AcpMessageData<T> : Resource<T>
    {
    }

    /// <summary>A single-resource payload (the older name of a JSON:API single-resource document).</summary>
    [System.Runtime.Serialization.DataContract]
    public class AcpMessagePayload<T> : SingleResourceDocument<T>
    {
    }

    /// <summary>A collection payload (the older name of a JSON:API collection document; used by the service host, 061).</summary>
    [System.Runtime.Serialization.DataContract]
    public class AcpCollectionMessagePayload<T> : CollectionResourceDocument<T>
    {
    }
}
