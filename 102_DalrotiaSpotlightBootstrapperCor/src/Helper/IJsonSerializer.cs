namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Serializes any object to a string and deserializes a string back into type T.
    /// </summary>
    public interface IJsonSerializer
    {
        string SerializeObject<T>(T data);

        T DeserializeObject<T>(string json);
    }
}
