/*
 * Persists the common tracking properties as a single serialized registry value named
 * MixpanelCommonProperties, and reads them back. Save overwrites that value on each call. Load
 * never returns null: it gives an empty dictionary when the value is absent or empty, or when
 * reading or deserializing fails.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using ILogger = Dalrotia.Spotlight.Bootstrapper.Logging.ILogger;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    [ExportEx(typeof(ICommonPropertiesStorage))]
    public class CommonPropertiesStorage : ICommonPropertiesStorage
    {
        private const string CommonPropertiesRegistryValue = "MixpanelCommonProperties";

        private readonly ILogger _logger = LoggerFactory.GetLogger<CommonPropertiesStorage>();
        private readonly IBootstrapperRegistry _registry;
        private readonly IBase64Serializer _serializer;

        public CommonPropertiesStorage(
            IBootstrapperRegistry registry,
            IBase64Serializer serializer)
        {
            _registry = registry;
            _serializer = serializer;
        }

        public void Save(IDictionary<string, object> properties)
        {
            _registry.Write(
                CommonPropertiesRegistryValue,
                _serializer.SerializeObject(properties));
        }

        public IDictionary<string, object> Load()
        {
            // Every failure path of TryLoad returns null, which becomes an empty dictionary here.
            return TryLoad() ?? new Dictionary<string, object>();
        }

        private IDictionary<string, object> TryLoad()
        {
            try
            {
                // A missing value reads as the null default and is caught by the IsNullOrEmpty
                // check, so the deserializer is never called.
                var data = _registry.Read(CommonPropertiesRegistryValue, null);
                return string.IsNullOrEmpty(data)
                    ? null
                    : _serializer.DeserializeObject<Dictionary<string, object>>(data);
            }
            catch (Exception exception)
            {
                // Read and deserialize errors are logged and treated as no stored data.
                _logger.Error(exception, "Failed to load common tracking properties from registry");
                return null;
            }
        }
    }
}
