/*
 * Turns Message objects into the JSON envelope text sent to a peer, and turns that text back into
 * messages. Writing builds the envelope by hand, so a payload already held as JSON text is
 * inserted as it is instead of being quoted again. Reading parses only the envelope and keeps the
 * payload as raw text, which the typed message constructors convert later. The single instance is
 * created lazily, and its constructor calls JsonObjectWrapperSerialization.Register before any
 * message is written or read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Dalrotia.Acp.Messages.Enums;
using Dalrotia.Acp.Serializer;
using ServiceStack.Text;

namespace Dalrotia.Acp.Messages
{
    /// <summary>
    /// Writes and reads the wire form of an ACP message:
    /// {"id":..,"type":"request|response|notification","verb":..,"host":..,"path":..,"sender":..,"status":200,"headers":{..},"payload":{..}}.
    /// A read payload stays as its JSON text until a typed message converts it.
    /// </summary>
    public class AcpMessageSerializer
    {
        private static readonly Lazy<AcpMessageSerializer> instance = new Lazy<AcpMessageSerializer>(() => new AcpMessageSerializer());

        private AcpMessageSerializer()
        {
            Common.Serialization.JsonObjectWrapperSerialization.Register();
        }

        public static AcpMessageSerializer Instance
        {
            get { return instance.Value; }
        }

        public string SerializeToJson(Message message)
        {
            var json = new StringBuilder("{");
            // Null fields are left out entirely. Append adds a separating comma only after the
            // opening brace, so the first field written gets none.
            Append(json, "acp", message.Acp);
            Append(json, "id", message.Id);
            Append(json, "type", message.Type.ToString().ToLowerInvariant());
            Append(json, "verb", message.Verb);
            Append(json, "host", message.Host);
            Append(json, "path", message.Path);
            Append(json, "sender", message.Sender);
            if (message.IsResponse())
            {
                // Status is written only for responses, as its integer code, e.g. 404 rather than
                // NotFound.
                json.Append(",\"status\":").Append((int)message.StatusCode);
            }
            if (message.Headers != null && message.Headers.Count > 0)
            {
                json.Append(",\"headers\":").Append(JsonSerializer.SerializeToString(new Dictionary<string, string>(message.Headers)));
            }
            if (message.Payload != null)
            {
                // A string payload is taken as ready JSON, so a message read by
                // DeserializeFromJson can be written again without re-encoding its payload.
                var payload = message.Payload as string ?? PayloadSerializer.ToJson(message.Payload);
                json.Append(",\"payload\":").Append(payload);
            }
            return json.Append('}').ToString();
        }

        /// <summary>Null when the text is not an ACP message.</summary>
        public Message DeserializeFromJson(string json)
        {
            try
            {
                var envelope = JsonObject.Parse(json);
                MessageType type;
                // The type is matched to the enum without regard to case. Text with no type that
                // parses yields null instead of a message.
                if (envelope == null || !Enum.TryParse(envelope.Get("type"), true, out type))
                {
                    return null;
                }

                // Any parsed type other than Request or Response becomes a Notification.
                var message = type == MessageType.Request ? new Request() : type == MessageType.Response ? (Message)new Response() : new Notification();
                message.Acp = envelope.Get("acp");
                message.Id = envelope.Get("id");
                message.Verb = envelope.Get("verb");
                message.Host = envelope.Get("host");
                message.Path = envelope.Get("path");
                message.Sender = envelope.Get("sender");
                int status;
                // A missing or non-numeric status leaves StatusCode at its default.
                if (int.TryParse(envelope.Get("status"), out status))
                {
                    message.StatusCode = (HttpStatusCode)status;
                }
                string headers;
                if (envelope.TryGetValue("headers", out headers) && !string.IsNullOrEmpty(headers))
                {
                    message.Headers = new Headers(JsonSerializer.DeserializeFromString<Dictionary<string, string>>(headers));
                }
                string payload;
                // An explicit JSON null payload is treated like an absent one, so Payload stays
                // null.
                if (envelope.TryGetValue("payload", out payload) && !string.IsNullOrEmpty(payload) && payload != "null")
                {
                    message.Payload = payload;
                }
                return message;
            }
            catch (Exception)
            {
                // A parse failure also yields null, so callers see malformed JSON and a non-ACP
                // message the same way.
                return null;
            }
        }

        private static void Append(StringBuilder json, string name, string value)
        {
            if (value == null) return;
            if (json.Length > 1) json.Append(',');
            // Values pass through the JSON serializer, so quotes and control characters in them
            // are escaped.
            json.Append('"').Append(name).Append("\":").Append(JsonSerializer.SerializeToString(value));
        }
    }
}
