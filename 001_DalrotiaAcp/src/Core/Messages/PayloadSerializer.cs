using ServiceStack.Text;

namespace Dalrotia.Acp.Serializer
{
    /// <summary>Writes and reads ACP payloads (JSON:API documents) as JSON text.</summary>
    public static class PayloadSerializer
    {
        public static string ToJson(object payload)
        {
            return JsonSerializer.SerializeToString(payload, payload.GetType());
        }

        /// <summary>The payload as TDocument: kept when it already is one, otherwise read from its JSON text.</summary>
        public static TDocument Convert<TDocument>(object payload)
        {
            if (payload == null) return default(TDocument);
            if (payload is TDocument document) return document;
            return JsonSerializer.DeserializeFromString<TDocument>(payload as string ?? ToJson(payload));
        }
    }
}
