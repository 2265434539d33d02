/*
 * Builds the serializable envelope for messages: a string id, a command or response name, and, in
 * Message<T>, a typed payload. The static factories on Message choose the kind. Requests get a
 * fresh process-wide id from UniqueIdProvider, responses reuse the id passed in, and notifications
 * carry none. The typed overloads forward to Message<T>. MessageType later recovers the kind from
 * which of these fields are set. MessageDescriptor and the NotifMessages constants pair a message
 * name with the Message<T> type that carries its payload.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    public static class UniqueIdProvider
    {
        /// <summary>
        /// Shared by all callers in the process and starts at 0, so the first id issued is "1".
        /// </summary>
        private static long lastUsedUniqueId;

        public static string Get()
        {
            // Interlocked.Increment gives concurrent callers distinct values, and the value it
            // returns is what gets formatted. For example, two threads starting from 5 receive "6"
            // and "7".
            return System.Threading.Interlocked.Increment(ref UniqueIdProvider.lastUsedUniqueId).ToString();
        }

        public static string GetLast()
        {
            // Reports the most recently issued id without advancing it, and returns "0" before any
            // Get call.
            return UniqueIdProvider.lastUsedUniqueId.ToString();
        }
    }

    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    [DataContract]
    public class Message
    {
        /// <summary>
        /// RESPONSE has the same value as Response, so there are still only three kinds.
        /// </summary>
        public enum Type { Request, Response, Notification, RESPONSE = Response }

        /// <summary>
        /// Leaves Id null and ResponseId at its default, so MessageType reports Notification.
        /// </summary>
        protected Message(MessageCommand command)
        {
            CommandId = command;
        }

        /// <summary>
        /// Id stays null here, but MessageType still reports Response because the response check
        /// comes first.
        /// </summary>
        protected Message(MessageResponse response)
        {
            ResponseId = response;
        }

        protected Message(string id, MessageCommand command)
        {
            CommandId = command;
            Id = id;
        }

        protected Message(string id, MessageResponse response)
        {
            ResponseId = response;
            Id = id;
        }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// A default MessageCommand or MessageResponse wraps a null string, which is how Command
        /// and MessageType tell an unset name from a set one.
        /// </summary>
        [DataMember(Name = "c")]
        public MessageCommand CommandId { get; set; }

        [DataMember(Name = "r")]
        public MessageResponse ResponseId { get; set; }

        /// <summary>
        /// Deserializable command identifier. Read only.
        /// </summary>
        public string Command
        {
            get
            {
                // Falls back to the response name when no command is set, and returns null when
                // neither is set.
                if (!string.IsNullOrEmpty(CommandId.ToString()))
                {
                    return CommandId.ToString();
                }
                else
                {
                    return ResponseId.ToString();
                }
            }
        }

        public Type MessageType
        {
            get 
            { 
                // The order matters. A non-empty response name wins regardless of Id, and only
                // after that does a missing Id mark a notification. An empty response name counts
                // as unset: CreateResponse("7", "") yields Request, because Id "7" is present.
                if (!string.IsNullOrEmpty(ResponseId.ToString()))
                {
                    return Type.Response;
                }
                else if (string.IsNullOrEmpty(Id))
                {
                    return Type.Notification;
                }
                return Type.Request;
            }
        }

        public static Message CreateRequest(string command)
        {
            // Each call consumes a new id, and a reply matches this request only if it is created
            // with this Id.
            return new Message(UniqueIdProvider.Get(), new MessageCommand(command));
        }

        public static Message CreateResponse(string id, string response)
        {
            // The caller supplies the id of the request being answered, and no new id is drawn.
            return new Message(id, new MessageResponse(response));
        }

        public static Message CreateNotification(string command)
        {
            return new Message(new MessageCommand(command));
        }

        /// <summary>
        /// The class constraint on T lets Message&lt;T&gt;.GetParameter return null when no payload
        /// of that type is present.
        /// </summary>
        public static Message<T> CreateRequest<T>(string command, T payload) where T : class
        {
            return Message<T>.CreateRequestWithPayload(command, payload);
        }

        public static Message<T> CreateResponse<T>(string id, string response, T payload) where T : class
        {
            return Message<T>.CreateResponseWithPayload(id, response, payload);
        }

        public static Message<T> CreateNotification<T>(string command, T payload) where T : class
        {
            return Message<T>.CreateNotificationWithPayload(command, payload);
        }

        /// <summary>
        /// Wrapping the name in a distinct struct lets the constructor overloads tell commands from
        /// responses even though both take a string.
        /// </summary>
        public struct MessageResponse
        {
            private readonly string response;

            public MessageResponse(string response)
            {
                this.response = response;
            }

            public override string ToString()
            {
                return this.response;
            }
        }

        public struct MessageCommand
        {
            private readonly string command;

            public MessageCommand(string command)
            {
                this.command = command;
            }

            public override string ToString()
            {
                return this.command;
            }
        }
    }

    public class MessageDescriptor
    {
        private Type parameterType;

        private string messageId;

        // The form the connection messages (018) use: a message without parameters.
        public MessageDescriptor(string messageId)
            : this(messageId, typeof(Message))
        {
        }

        /// <summary>
        /// Stores both values as given, without checks, so null names or types are kept.
        /// </summary>
        public MessageDescriptor(string messageId, Type parameterType)
        {
            this.messageId = messageId;
            this.parameterType = parameterType;
        }

        public string MessageId
        {
            get { return this.messageId; }
        }

        public Type ParameterType
        {
            get { return this.parameterType; }
        }
    }

    [DataContract]
    public class NotifCommandBase
    {
        /// <summary>
        /// TrackingId is not set here and stays null until assigned.
        /// </summary>
        public NotifCommandBase(string htmlMessage, int ageInSeconds = 0, string display = "overwrite", string displayPriority = "default")
        {
            AgeInSeconds = ageInSeconds;
            HtmlMessage = htmlMessage;
            Display = display;
            DisplayPriority = displayPriority;
        }

        [DataMember(Name = "a")]
        public int AgeInSeconds { get; set; }

        [DataMember(Name = "d")]
        public string Display { get; set; }

        [DataMember(Name = "m")]
        public string HtmlMessage { get; set; }

        [DataMember(Name = "pr")]
        public string DisplayPriority { get; set; }

        [DataMember(Name = "ti")]
        public string TrackingId { get; set; }
    }

    public static class NotifMessages
    {
        public const string NotifMessage = "NOTIF.MESSAGE";
        public const string NotifUpdate = "NOTIF.UPDATE";
        public const string NotifUpdateSuccess = "NOTIF.UPDATE.SUCCESS";

        public static MessageDescriptor NotifMessageDescriptor
        {
            // Each read builds a new descriptor instance.
            get { return new MessageDescriptor(NotifMessage, typeof(Message<NotifMessageCommand>)); }
        }

        public static MessageDescriptor NotifUpdateDescriptor
        {
            get { return new MessageDescriptor(NotifUpdate, typeof(Message<NotifUpdateCommand>)); }
        }

        public static MessageDescriptor NotifUpdateSuccessDescriptor
        {
            get { return new MessageDescriptor(NotifUpdateSuccess, typeof(Message<NotifUpdateSuccessResponse>)); }
        }
    }

    /// <summary>
    /// Same shape as EventArgs&lt;T&gt;, but it exposes the wrapped value as Message.
    /// </summary>
    public class MessageReceivedEventArgs<T> : EventArgs
    {
        public MessageReceivedEventArgs(T message)
        {
            Message = message;
        }

        public T Message { get; private set; }
    }

    [DataContract]
    public class Message<T> : Message where T : class
    {
        public Message(MessageCommand command, T parameters)
            : base(command)
        {
            this.Parameters = parameters;
        }

        // Joined from the older copy of this class (Dalrotia/OE/WinCore/Message.cs, left out of the build).
        public Message(MessageResponse response, T parameters)
            : base(response)
        {
            this.Parameters = parameters;
        }

        private Message(string id, MessageCommand command, T parameters)
            : base(id, command)
        {
            this.Parameters = parameters;
        }

        private Message(string id, MessageResponse response, T parameters)
            : base(id, response)
        {
            this.Parameters = parameters;
        }

        [DataMember(Name = "p")]
        public T Parameters { get; set; }

        public static Message<T> CreateRequestWithPayload(string command, T payload)
        {
            // Draws the id from the same counter as the untyped CreateRequest, so typed and
            // untyped requests never share an id.
            return new Message<T>(UniqueIdProvider.Get(), new MessageCommand(command), payload);
        }

        public static Message<T> CreateResponseWithPayload(string id, string response, T payload)
        {
            return new Message<T>(id, new MessageResponse(response), payload);
        }

        public static Message<T> CreateNotificationWithPayload(string command, T payload)
        {
            // Uses the command-only base constructor, so Id stays null and the message reads as a
            // Notification.
            return new Message<T>(new MessageCommand(command), payload);
        }
    
        public static T GetParameter(Message message)
        {
            // Returns null when message is null, when it is a plain Message, or when it is a
            // Message of another payload type. Callers cannot tell these cases from a genuinely
            // null payload.
            Message<T> typedSmMessage = message as Message<T>;
            if (typedSmMessage != null)
            {
                return typedSmMessage.Parameters;
            }

            return null;
        }
    }

    [DataContract]
    public class NotifUpdateSuccessResponse
    {
        public NotifUpdateSuccessResponse(string version)
        {
            this.Version = version;
        }

        [DataMember(Name = "v")]
        public string Version { get; set; }
    }
}
