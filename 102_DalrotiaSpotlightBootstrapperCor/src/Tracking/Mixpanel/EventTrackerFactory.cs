/*
 * Creates Mixpanel event trackers for the DI container and supplies the folder where unsent events
 * are kept. GetProductUnsentEventsPath is exported under the contract key that the constructor
 * imports, so the path reaches every tracker through the container. Each creation builds a new
 * library factory. Its options can have the Mixpanel URL replaced by a MixpanelUrlOverride value
 * from the common registry, read when the options are created. Common properties are rebuilt, and
 * stored again, on every CreateTracker call.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using System.IO;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Common.Mixpanel;
using Dalrotia.Common.Mixpanel.Processing;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    public class EventTrackerFactory
    {
        /// <summary>
        /// Links the exported path method to the constructor parameter, so both must use this exact
        /// string.
        /// </summary>
        public const string UnsentEventsPathContractKey = "UnsentEventsPathContractKey";
        private readonly ITrackingOptions _trackingOptions;
        private readonly ICommonPropertiesFactory _commonPropertiesFactory;
        private readonly ICommonDalrotiaRegistry _commonDalrotiaRegistry;
        private readonly IMixpanelLogger _logger;
        private readonly string _unsentEventsPath;

        public EventTrackerFactory(ITrackingOptions trackingOptions,
            ICommonPropertiesFactory commonPropertiesFactory,
            ICommonDalrotiaRegistry commonDalrotiaRegistry,
            IMixpanelLogger logger,
            [ImportEx(UnsentEventsPathContractKey)] string unsentEventsPath)
        {
            _trackingOptions = trackingOptions;
            _commonPropertiesFactory = commonPropertiesFactory;
            _commonDalrotiaRegistry = commonDalrotiaRegistry;
            _logger = logger;
            _unsentEventsPath = unsentEventsPath;
        }

        /// <summary>
        /// Exported as the IEventTracker factory method. The logger is cast to the library's logger
        /// interface, which MixpanelLogger implements; an IMixpanelLogger that does not implement
        /// it makes the cast throw InvalidCastException.
        /// </summary>
        [ExportEx(typeof(IEventTracker))]
        public IEventTracker CreateTracker()
        {
            return CreateFactory()
                .CreateTracker(
                    _unsentEventsPath,
                    _trackingOptions.TrackingToken,
                    _trackingOptions.TelemetryId,
                    _commonPropertiesFactory.Create(),
                    (Dalrotia.Common.Mixpanel.Logging.ILogger)_logger);
        }

        /// <summary>
        /// Uses the same unsent-events folder as CreateTracker, but needs neither the token nor
        /// common properties.
        /// </summary>
        public IUnsentEventsTracker CreateUnsentTracker()
        {
            return CreateFactory().CreateUnsentEventsTracker(_unsentEventsPath);
        }

        [ExportEx(UnsentEventsPathContractKey)]
        public static string GetProductUnsentEventsPath(IEnvironment environment)
        {
            var commonAppDataFolder = environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            // Aggregate(Path.Combine) joins the parts left to right. For example, C:\ProgramData,
            // then the company name, then Telemetry and UnsentEvents gives
            // C:\ProgramData\<company>\Telemetry\UnsentEvents.
            return new[] { commonAppDataFolder, ProductDefinitions.CompanyName, "Telemetry", "UnsentEvents" }.Aggregate(Path.Combine);
        }

        private IMixpanelEventTrackerFactory CreateFactory()
        {
            // The lambda defers the registry read until options are created. A missing value reads
            // as empty, which leaves the default URL in place.
            return new ExtendedMixpanelEventTrackerFactory(() => _commonDalrotiaRegistry.Read("MixpanelUrlOverride", string.Empty));
        }

        /// <summary>
        /// Library factory that differs from its base only by wrapping the options factory.
        /// </summary>
        private class ExtendedMixpanelEventTrackerFactory : MixpanelEventTrackerFactory
        {
            private readonly System.Func<string> _mixpanelUrlProvider;

            public ExtendedMixpanelEventTrackerFactory(System.Func<string> mixpanelUrlProvider)
            {
                _mixpanelUrlProvider = mixpanelUrlProvider;
            }

            public override IMixpanelClientOptionsFactory CreateOptionsFactory()
            {
                // The base options are built first and then adjusted by the wrapper.
                return new OverridenOptionsFactory(base.CreateOptionsFactory(), _mixpanelUrlProvider);
            }
        }

        private class OverridenOptionsFactory : IMixpanelClientOptionsFactory
        {
            private readonly IMixpanelClientOptionsFactory _innerFactory;
            private readonly System.Func<string> _mixpanelUriProvider;

            public OverridenOptionsFactory(IMixpanelClientOptionsFactory innerFactory, System.Func<string> mixpanelUriProvider)
            {
                _innerFactory = innerFactory;
                _mixpanelUriProvider = mixpanelUriProvider;
            }

            public Dalrotia.Common.Mixpanel.Mixpanel.NET.MixpanelClientOptions Create()
            {
                var options = _innerFactory.Create();
                var url = _mixpanelUriProvider.Invoke();
                // Only a non-empty absolute URI replaces the default. A relative or malformed
                // value such as "api/track" is ignored without logging.
                if (!string.IsNullOrEmpty(url) && System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri))
                {
                    options.MixpanelUrl = uri;
                }

                return options;
            }
        }
    }
}
