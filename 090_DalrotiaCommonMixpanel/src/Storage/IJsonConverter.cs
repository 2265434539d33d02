namespace Dalrotia.Common.Mixpanel.Storage
{
    /// <summary>
    /// Interface of JSON converters that can serialize/deserialize class instances.
    /// </summary>
    /// <typeparam name="T">The instance type.</typeparam>
    interface IJsonConverter<T> where T : class
    {
        /// <summary>
        /// Deserializes the specified JSON string to object of type T.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of the class T constructed from the JSON string.</returns>
        T DeserializeObject(string json);

        /// <summary>
        /// Serializes the specified data to a JSON string.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A JSON string constructed from the specified instance of T.</returns>
        string SerializeObject(T data);
    }
}
