/*
 * Reads the registry value "MixpanelCommonProperties", decodes it with the Base64 serializer into
 * a string-keyed dictionary and returns it, or returns null when that value is null or empty.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.Tracking
{
    public class MixpanelCommonPropertiesProvider
    {
        private readonly ICommonDalrotiaRegistry _registry;
        private readonly IBase64Serializer _base64Serializer;

        public MixpanelCommonPropertiesProvider(ICommonDalrotiaRegistry registry, IBase64Serializer base64Serializer)
        {
            _registry = registry;
            _base64Serializer = base64Serializer;
        }

        public IDictionary<string, object> GetCommonProperties()
        {
            var mixpanelCommonProperties = _registry.Read("MixpanelCommonProperties", null);
            // A null or empty value yields null, not an empty dictionary, so callers must check
            // for null before using the result.
            if (string.IsNullOrEmpty(mixpanelCommonProperties))
            {
                return null;
            }

            // There is no try/catch here, so any exception the serializer throws reaches the
            // caller.
            var commonProperties =
                _base64Serializer.DeserializeObject<Dictionary<string, object>>(mixpanelCommonProperties);
            return commonProperties;
        }
    }
}
