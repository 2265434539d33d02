namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Usings

    using System;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using Dalrotia.Spotlight.Bootstrapper.Logging;
    using DryIocAttributes;
    using ILogger = Dalrotia.Spotlight.Bootstrapper.Logging.ILogger;

    #endregion

    #region Interface

    public interface IJsonSerializer
    {
        #region Methods

        T DeserializeObject<T>(string json);

        string SerializeObject<T>(T data);

        #endregion
    }

    #endregion

    /// <summary>
    /// Json serializer.
    /// </summary>
    [ExportEx(typeof(IJsonSerializer))]
    public class JsonSerializer : IJsonSerializer
    {
        #region Private Fields

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger _logger;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonSerializer" /> class.
        /// </summary>
        public JsonSerializer(ILogger<JsonSerializer> logger)
        {
            this._logger = logger;
        }

        #region Methods

        /// <summary>
        /// The deserialize object.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <typeparam name="T">Type of object to deserialize.</typeparam>
        /// <returns>The deserialized object.</returns>
        public T DeserializeObject<T>(string json)
        {
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                // The input is encoded as UTF-16 here. DataContractJsonSerializer detects the
                // encoding from the bytes it reads.
                using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    return (T)serializer.ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, $"Unable to deserialize {nameof(json)} of type {typeof(T)}");
                return default(T);
            }
        }

        /// <summary>
        /// The serialize object.
        /// </summary>
        /// <param name="data">The object to serialize.</param>
        /// <typeparam name="T">Type of object to serialize.</typeparam>
        /// <returns>The serialized object.</returns>
        public string SerializeObject<T>(T data)
        {
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                using (var stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, data);
                    // The stream is rewound so that the reader starts at the beginning of the
                    // written JSON.
                    stream.Seek(0, SeekOrigin.Begin);

                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.Error(ex, $"Unable to serialize {nameof(data)} of type {typeof(T)}");
                return null;
            }
        }

        #endregion
    }
}
