/*
 * Round-trips objects through DataContractSerializer XML encoded as Base64 text, and turns any
 * failure into a logged error and a fallback result instead of an exception.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(IBase64Serializer))]
    public class Base64Serializer : IBase64Serializer
    {
        private readonly ILogger _logger;
        public Base64Serializer(ILogger<Base64Serializer> logger)
        {
            _logger = logger;
        }

        public T DeserializeObject<T>(string base64String)
        {
            try
            {
                var serializer = new DataContractSerializer(typeof(T));
                using (var memoryStream = new MemoryStream(Convert.FromBase64String(base64String)))
                {
                    return (T)serializer.ReadObject(memoryStream);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Unable to serialize {nameof(base64String)} of type {typeof(T)}");

                // Invalid Base64, a null string or XML that does not fit T all end here, so
                // callers get null for reference types and zero-like defaults for value types.
                return default(T);
            }
        }

        public string SerializeObject<T>(T data)
        {
            try
            {
                var serializer = new DataContractSerializer(typeof(T));
                using (var memoryStream = new MemoryStream())
                {
                    serializer.WriteObject(memoryStream, data);
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Unable to serialize {nameof(data)} of type {typeof(T)}");

                // Callers must treat null as failure, since a successful call returns a Base64
                // string.
                return null;
            }
        }
    }
}
