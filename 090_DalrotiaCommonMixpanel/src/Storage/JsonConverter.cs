/*
 * Wraps TinyJson serialization for one reference type, logging any exception and returning null
 * instead of throwing.
 */
using Dalrotia.Common.Mixpanel.Logging;
using TinyJson;

namespace Dalrotia.Common.Mixpanel.Storage
{
    internal sealed class JsonConverter<T> : IJsonConverter<T> where T : class
    {
        private readonly ILogger _logger;

        public JsonConverter(ILogger logger)
        {
            _logger = logger;
        }

        public T DeserializeObject(string json)
        {
            try
            {
                return JSONParser.FromJson<T>(json);
            }
            catch (System.Exception error)
            {
                _logger.Error(error, "Failed to deserialize string into object of type " + typeof(T).Name);
                // Callers must treat null as failure, and the storage record constructor throws on
                // it.
                return null;
            }
        }

        public string SerializeObject(T data)
        {
            try
            {
                return JSONWriter.ToJson(data);
            }
            catch (System.Exception error)
            {
                _logger.Error(error, "Failed to serialize instance of type " + typeof(T).Name);
                // A StreamWriter given this null writes nothing, which leaves the file empty.
                return null;
            }
        }
    }
}
