// Replacement for the TinyJson library: the JSONParser/JSONWriter entry points the code calls,
// handing the work on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace TinyJson
{
    public static class JSONParser
    {
        public static T FromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public static class JSONWriter
    {
        public static string ToJson(this object item) => JsonConvert.SerializeObject(item);
    }
}
