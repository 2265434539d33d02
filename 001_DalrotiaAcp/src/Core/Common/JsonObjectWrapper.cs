namespace Dalrotia.Acp.Common
{
    /// <summary>A JSON object carried as its text; ACP writes it as the object itself (see AcpMessageSerializer).</summary>
    public class JsonObjectWrapper
    {
        public JsonObjectWrapper()
        {
        }

        public JsonObjectWrapper(string data)
        {
            Data = data;
        }

        public string Data { get; set; }

        public override string ToString()
        {
            return Data ?? string.Empty;
        }
    }
}

namespace Dalrotia.Acp.Common.Serialization
{
    using ServiceStack.Text;

    public static class JsonObjectWrapperSerialization
    {
        /// <summary>A wrapped JSON object is written and read as the object itself, not as a string.</summary>
        public static void Register()
        {
            JsConfig<JsonObjectWrapper>.RawSerializeFn = wrapper => string.IsNullOrEmpty(wrapper.Data) ? "null" : wrapper.Data;
            JsConfig<JsonObjectWrapper>.RawDeserializeFn = json => new JsonObjectWrapper(json);
        }
    }
}
