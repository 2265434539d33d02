/*
 * Serializes any object to a string and deserializes a string back into type T.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public interface IBase64Serializer
    {
        string SerializeObject<T>(T data);

        T DeserializeObject<T>(string json);
    }
}
