/*
 * Merges the dictionaries from every registered properties provider into one set of common
 * tracking properties, saves it through the storage and returns it. Providers are visited in
 * enumeration order. When two supply the same key, the later value overwrites the earlier one
 * after an error is logged. A provider that throws is recorded by type name under
 * FailedPropertyProviders and marks the set Incomplete, so one failure does not stop the other
 * providers.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using ILogger = Dalrotia.Spotlight.Bootstrapper.Logging.ILogger;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    [ExportEx(typeof(ICommonPropertiesFactory))]
    internal class CommonPropertiesFactory : ICommonPropertiesFactory
    {
        private readonly ILogger _logger = LoggerFactory.GetLogger<CommonPropertiesFactory>();
        private readonly IEnumerable<IPropertiesProvider> _propertiesProviders;
        private readonly ICommonPropertiesStorage _commonPropertiesStorage;

        public CommonPropertiesFactory(
            IEnumerable<IPropertiesProvider> propertiesProviders,
            ICommonPropertiesStorage commonPropertiesStorage)
        {
            _propertiesProviders = propertiesProviders;
            _commonPropertiesStorage = commonPropertiesStorage;
        }

        public IDictionary<string, object> Create()
        {
            var properties = new Dictionary<string, object>();
            // Errors that escape the per-provider handling, for example from enumerating the
            // providers, record this factory's own type as failed. Properties collected before the
            // error are kept.
            try
            {
                _propertiesProviders.ForEach(provider => Contribute(provider, properties));
            }
            catch (System.Exception exception)
            {
                _logger.Error(exception, "Unable to add event properties");
                AddFailedProvider(GetType().ToString(), properties);
            }

            // Saved even when incomplete, so the stored copy always matches what is returned.
            _commonPropertiesStorage.Save(properties);
            return properties;
        }

        private void Contribute(IPropertiesProvider provider, IDictionary<string, object> properties)
        {
            try
            {
                Contribute(provider.GetProperties(), properties);
            }
            catch (System.Exception exception)
            {
                // A null provider throws inside the try above and lands here. The ?. then gives a
                // null type name instead of a second exception.
                var providerType = provider?.GetType().ToString();
                _logger.Error(exception, "Failed to get properties from property provider {providerType}");
                AddFailedProvider(providerType, properties);
            }
        }

        private void Contribute(IDictionary<string, object> source, IDictionary<string, object> target)
        {
            foreach (var sourceProperty in source)
            {
                // Last writer wins. If two providers both supply "Download Source", the second
                // value stays and one error is logged.
                if (target.ContainsKey(sourceProperty.Key))
                {
                    _logger.Error($"Duplicate property {sourceProperty.Key}.");
                }

                target[sourceProperty.Key] = sourceProperty.Value;
            }
        }

        private static void AddFailedProvider(string providerType, IDictionary<string, object> properties)
        {
            // Reuses the existing list, or creates and stores a new one when the key is absent or
            // holds something other than a List<string>. Two failed providers therefore give one
            // list with both type names.
            var failedProviders = properties.TryGetValue("FailedPropertyProviders", out var providers) && providers is List<string> list 
                ? list 
                : (List<string>)(properties["FailedPropertyProviders"] = new List<string>());
            
            failedProviders.Add(providerType);
            // Any recorded failure marks the whole set as incomplete.
            properties["Incomplete"] = true;
        }
    }
}
