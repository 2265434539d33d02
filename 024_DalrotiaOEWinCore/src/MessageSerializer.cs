// The JSON serializer of the OE wire messages ({"id","c"|"r","p"}), first commit lacks it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;
using Message = Dalrotia.OE.WinCore.Interface.Message;

namespace Dalrotia.OE.WinCore
{
    public static class MessageSerializer
    {
        /// <summary>
        /// Maps a message id to the type of its Parameters; it is shared by all callers and guarded
        /// by LockObject.
        /// </summary>
        private static readonly Dictionary<string, Type> MessageTypes = new Dictionary<string, Type>();
        private static readonly object LockObject = new object();

        /// <summary>Sets the serializer options the messages need (DataMember names, no nulls).</summary>
        public static void Initialize()
        {
            // A process-wide ServiceStack setting: null members are left out of every ServiceStack
            // serialization in the process, not only messages.
            JsConfig.IncludeNullValues = false;
        }

        public static void RegisterMessage(MessageDescriptor descriptor)
        {
            // Registering an id again replaces its type.
            lock (LockObject)
                MessageTypes[descriptor.MessageId] = descriptor.ParameterType;
        }

        public static void RegisterMessages(IEnumerable<MessageDescriptor> descriptors)
        {
            foreach (var descriptor in descriptors)
                RegisterMessage(descriptor);
        }

        public static string SerializeMessage(Message message)
        {
            // The JSON is put together by hand, so the keys are exactly "id", "c" or "r", and "p".
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(message.Id))
                parts.Add("\"id\":" + JsonSerializer.SerializeToString(message.Id));
            // A message with a response id is written as a response with "r" only; otherwise the
            // command id goes out as "c".
            if (!string.IsNullOrEmpty(message.ResponseId.ToString()))
                parts.Add("\"r\":" + JsonSerializer.SerializeToString(message.ResponseId.ToString()));
            else
                parts.Add("\"c\":" + JsonSerializer.SerializeToString(message.CommandId.ToString()));
            // Parameters is found by reflection, so any message subclass with such a property is
            // covered, and it is serialized as its runtime type. Example: Id "5", command "ping"
            // and no parameters give {"id":"5","c":"ping"}.
            var parameters = message.GetType().GetProperty("Parameters");
            var value = parameters?.GetValue(message);
            if (value != null)
                parts.Add("\"p\":" + JsonSerializer.SerializeToString(value, value.GetType()));
            return "{" + string.Join(",", parts) + "}";
        }

        /// <summary>The command (or response) name of a serialized message; null when it can't be read.</summary>
        public static string DeSerializeCommand(string message)
        {
            var json = Parse(message);
            if (json == null)
                return null;
            // "c" is checked before "r"; a message with neither gives null.
            return json.ContainsKey("c") ? json["c"] : json.ContainsKey("r") ? json["r"] : null;
        }

        public static Message DeSerializeMessage(string message)
        {
            // The name found is used as the registry key.
            return DeSerializeMessage(DeSerializeCommand(message), message);
        }

        /// <summary>Reads a message as the type registered for the message id; a plain message when none is registered.</summary>
        public static Message DeSerializeMessage(string messageId, string message)
        {
            var json = Parse(message);
            if (json == null)
                return null;
            Type type;
            lock (LockObject)
                MessageTypes.TryGetValue(messageId ?? string.Empty, out type);
            type = type ?? typeof(Message);
            // GetUninitializedObject makes the instance without running any constructor or field
            // initializer, so only the members set below have values.
            var result = (Message)FormatterServices.GetUninitializedObject(type);
            result.Id = json.ContainsKey("id") ? json["id"] : null;
            if (json.ContainsKey("r"))
                result.ResponseId = new Message.MessageResponse(json["r"]);
            else if (json.ContainsKey("c"))
                result.CommandId = new Message.MessageCommand(json["c"]);
            // If the type has no Parameters property, or the JSON has no "p", the payload is
            // ignored.
            var parameters = type.GetProperty("Parameters");
            if (parameters != null && json.ContainsKey("p"))
                parameters.SetValue(result, JsonSerializer.DeserializeFromString(json.GetUnescaped("p") ?? json["p"], parameters.PropertyType));
            return result;
        }

        /// <summary>Adds the OAuth access token to an outgoing message as "token".</summary>
        public static string PatchOutgoingMessage(string message, string oauthAccessToken)
        {
            if (string.IsNullOrEmpty(oauthAccessToken) || string.IsNullOrEmpty(message))
                return message;
            // Works on the trimmed text, and anything after the last closing brace is dropped.
            // Example: {"c":"x"} with token t gives {"c":"x","token":"t"}, and {} gives
            // {"token":"t"}.
            var body = message.Trim();
            var end = body.LastIndexOf('}');
            // Text that does not start with { or has no } is returned unchanged.
            if (!body.StartsWith("{") || end < 0)
                return message;
            // The comma is left out for an empty object, so the result stays valid JSON.
            var separator = body.Substring(1, end - 1).Trim().Length == 0 ? string.Empty : ",";
            return body.Substring(0, end) + separator + "\"token\":" + JsonSerializer.SerializeToString(oauthAccessToken) + "}";
        }

        /// <summary>Strips what the transport may put around an incoming message (byte order mark, white space).</summary>
        public static string PatchIncomingMessage(string message)
        {
            // Null stays null; the byte order mark is removed after the surrounding white space.
            return message?.Trim().TrimStart('\uFEFF');
        }

        private static JsonObject Parse(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return null;
            // Any parse failure gives null, which the deserializers pass on as null.
            try
            {
                return JsonObject.Parse(message);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
