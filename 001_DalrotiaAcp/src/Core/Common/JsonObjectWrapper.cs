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
