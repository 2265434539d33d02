/*
 * Command-line entry point that picks one job from its arguments: tracking preset-up events,
 * sending queued unsent events, or uploading log excerpts to Sentry and then sending a crash end
 * event. Each job builds its own registry, tracker and helper objects on the spot, with FakeLogger
 * wherever a logger is required. The tracking jobs call asynchronous trackers and block on a
 * ManualResetEvent until TrackingCompleted is raised. Any exception that escapes a job makes Main
 * return -1; otherwise it returns 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using Dalrotia.Common.Mixpanel;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.SecurityProtocols;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.ReportingTool.Sentry;
using Dalrotia.Spotlight.Bootstrapper.ReportingTool.Tracking;
using SharpRaven;
using EventTrackerFactory = Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel.EventTrackerFactory;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                // Runs before any job, so whatever protocol settings it applies are already in
                // place for the network calls made afterwards.
                TryEnforceTls12OrHigherSupport();

                // This job needs more than three arguments: the switch, the event storage folder,
                // and the raw events. Skip(1) starts the sequence at the folder path, and entries
                // that fail to parse are dropped before tracking.
                if (args.Length > 3 && args[0].Equals("/TrackPresetupEvents", StringComparison.InvariantCultureIgnoreCase))
                {
                    TrackPresetupEvents(args[1], args.Skip(1));
                    return 0;
                }

                // With exactly one argument the queued events are always sent; the queue folders
                // are deleted only when that argument is /TrackUnsentEventsAndCleanup, compared
                // case-insensitively. Any other single argument sends without cleanup.
                if (args.Length == 1)
                {
                    TrackUnsentEvents(args[0].Equals("/TrackUnsentEventsAndCleanup", StringComparison.InvariantCultureIgnoreCase));
                }

                // Argument layout is exit code, component id, log folder, then one or more file
                // name patterns; e.g. "5 bootstrapper C:\Logs *.log" reports the *.log files and
                // then sends the end event. A non-numeric first argument makes int.Parse throw, so
                // Main returns -1.
                if (args.Length >= 4)
                {
                    int exitCode = int.Parse(args[0]);
                    string componentId = args[1];
                    SendLogsToSentry(exitCode, componentId, args[2], args.Skip(3).ToArray());

                    // The crash end event is sent only for the bootstrapper component, compared
                    // ordinally and case-insensitively.
                    if (componentId.Equals("bootstrapper", StringComparison.OrdinalIgnoreCase))
                    {
                        SendMatchingEndEvent(exitCode);
                    }
                }

                return 0;
            }
            catch
            {
                // Every failure, from parsing or from any job, is reduced to this exit code with
                // no detail kept.
                return -1;
            }
        }

        /// <summary>
        /// Turns "name@digits:key=value;key=value" into a PresetupEvent. For example,
        /// "Start@&lt;digits&gt;:Silent=true;Step=3;Mode=full" gives Name "Start", Time from the
        /// digits read as a UTC FILETIME, and properties Silent=true (bool), Step=3 (int) and
        /// Mode="full" (string). Returns null if the text does not match or any step throws.
        /// </summary>
        private static PresetupEvent ParsePresetupEvent(string rawEvent)
        {
            // Tries bool first, then int, and otherwise keeps the text: "True" becomes a bool,
            // "42" an int, and "3.5" or "2147483648" stay strings.
            object ParseValue(string rawValue)
            {
                if (bool.TryParse(rawValue, out bool boolResult))
                {
                    return boolResult;
                }

                if (int.TryParse(rawValue, out int intResult))
                {
                    return intResult;
                }

                return rawValue;
            }

            try
            {
                // The name is everything before the first '@' and cannot contain '@'; only digits
                // may sit between '@' and ':'. The property part needs at least one character, so
                // an event with nothing after ':' is rejected.
                Match match = Regex.Match(rawEvent, @"^(?<eventName>[^@]+)@(?<fileTimeUtc>[\d]+):(?<properties>.+)$");

                if (!match.Success)
                {
                    return null;
                }

                string eventName = match.Groups["eventName"].Value;
                // long.Parse throws on too many digits, and FromFileTimeUtc throws on values
                // outside its range; the catch turns both into null.
                DateTime time = DateTime.FromFileTimeUtc(long.Parse(match.Groups["fileTimeUtc"].Value));

                string rawProperties = match.Groups["properties"].Value;
                var properties = new Dictionary<string, object>();

                // Pairs without exactly one '=' (such as "flag" or "a=b=c") are skipped. A
                // repeated key keeps its last value because the indexer overwrites.
                foreach (string rawProperty in rawProperties.Split(new[] { ';' }))
                {
                    string[] rawPropertyParts = rawProperty.Split(new[] { '=' });

                    if (rawPropertyParts.Length == 2)
                    {
                        properties[rawPropertyParts[0]] = ParseValue(rawPropertyParts[1]);
                    }
                }

                return new PresetupEvent { Name = eventName, Time = time, Properties = properties };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Throws when the storage folder is missing, so Main returns -1 before anything is
        /// tracked. Events are tracked one at a time, in argument order, with an empty set of
        /// common properties.
        /// </summary>
        private static void TrackPresetupEvents(string eventStoragePath, IEnumerable<string> rawEvents)
        {
            if (!Directory.Exists(eventStoragePath))
            {
                throw new DirectoryNotFoundException($"Event storage {eventStoragePath} does not exist");
            }

            var registryFactory = new RegistryFactory(new Registry(new FakeLogger<Registry>()));
            ICommonDalrotiaRegistry commonDalrotiaRegistry = registryFactory.CreateCommonDalrotiaRegistry();

            var eventTrackerFactory = new EventTrackerFactory(
                new TrackingOptions(commonDalrotiaRegistry),
                new EmptyPropertiesFactory(),
                commonDalrotiaRegistry,
                new MixpanelLogger(new FakeLogger<MixpanelLogger>()),
                eventStoragePath
            );

            using (IEventTracker tracker = eventTrackerFactory.CreateTracker())
            {
                tracker.EventTrackerEnabled = true;

                foreach (PresetupEvent presetupEvent in rawEvents.Select(ParsePresetupEvent).Where(e => e != null))
                {
                    var trackingCompletedEvent = new ManualResetEvent(false);

                    // Set to null first so the lambda can refer to itself when it unsubscribes.
                    EventHandler onTrackingCompleted = null;

                    onTrackingCompleted = (sender, args) =>
                    {
                        // Unsubscribing stops this handler from firing again and setting an old
                        // wait handle on later iterations.
                        tracker.TrackingCompleted -= onTrackingCompleted;
                        trackingCompletedEvent.Set();
                    };

                    // Subscribing before TrackAsync means a completion raised right away is not
                    // missed.
                    tracker.TrackingCompleted += onTrackingCompleted;
                    tracker.TrackAsync(presetupEvent.Name, presetupEvent.Time, presetupEvent.Properties);

                    // There is no timeout, so the loop moves on only after the handler for this
                    // event has run.
                    trackingCompletedEvent.WaitOne();
                }
            }
        }

        private static void TryEnforceTls12OrHigherSupport()
        {
            var servicePointManager = new ServicePointManagerWrapper();
            var securityProtocolManager = new SecurityProtocolManager(servicePointManager, new FakeLogger<SecurityProtocolManager>());
            securityProtocolManager.TryEnforceTls12OrHigherSupport();
        }

        /// <summary>
        /// Wires the Sentry path. The file info provider picks the files in the folder that match
        /// the patterns, the content provider reads their tails within a size budget, and the error
        /// sink sanitizes the text and captures one event through a client with a scrubber. No
        /// event is sent when no files are found.
        /// </summary>
        private static void SendLogsToSentry(int exitCode, string componentId, string logFilePath, string[] fileNamePatterns)
        {
            var fileSystemUtils = new FileSystemUtils(new FakeLogger<FileSystemUtils>());
            var registryFactory = new RegistryFactory(new Registry(new FakeLogger<Registry>()));
            ICommonDalrotiaRegistry commonDalrotiaRegistry = registryFactory.CreateCommonDalrotiaRegistry();
            IDalrotiaSecurityRegistry dalrotiaSecurityRegistry = registryFactory.CreateDalrotiaSecurityRegistry();
            var logFileContentProvider = new SentryLogFileContentProvider(new DataCollection.LogFileInfoProvider(fileSystemUtils), fileSystemUtils);
            var ravenClientFactory = new RavenClientFactory(dalrotiaSecurityRegistry);
            var sentryErrorSink = new SentryErrorSink(new DataCollection.LogSanitizer(), ravenClientFactory.Create(new SentryDataScrubber()), new TrackingOptions(commonDalrotiaRegistry));
            sentryErrorSink.SendEvent(exitCode, componentId, logFileContentProvider.GetContent(logFilePath, fileNamePatterns));
        }

        private static void TrackUnsentEvents(bool cleanup)
        {
            // Only the cleanup step uses these paths; the tracker reads its queue from the folder
            // returned by GetProductUnsentEventsPath.
            string dalrotia = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia");
            string eventsPath = Path.Combine(dalrotia, @"Telemetry\UnsentEvents");
            var unsentEventsSentCompletedEvent = new ManualResetEvent(false);
            TimeSpan unsentEventsTimeout = GetUnsentEventsTimeout();

            var registryFactory = new RegistryFactory(new Registry(new FakeLogger<Registry>()));
            ICommonDalrotiaRegistry commonDalrotiaRegistry = registryFactory.CreateCommonDalrotiaRegistry();
            var environment = new EnvironmentWrapper();

            using (IUnsentEventsTracker unsentTracker = new EventTrackerFactory(
                new TrackingOptions(commonDalrotiaRegistry),
                new EmptyPropertiesFactory(),
                commonDalrotiaRegistry,
                new MixpanelLogger(new FakeLogger<MixpanelLogger>()),
                EventTrackerFactory.GetProductUnsentEventsPath(environment)).CreateUnsentTracker())
            {
                // Subscribed before TrackUnsentEventsAsync starts, so an early completion still
                // sets the handle.
                unsentTracker.TrackingCompleted += (sender, args) => unsentEventsSentCompletedEvent.Set();
                unsentTracker.EventTrackerEnabled = true;

                unsentTracker.TrackUnsentEventsAsync();

                // Waits until completion or the timeout; the result is ignored and the tracker is
                // disposed either way.
                unsentEventsSentCompletedEvent.WaitOne(unsentEventsTimeout);
            }

            if (cleanup)
            {
                // Throws if the folder does not exist, which makes Main return -1 and leaves the
                // parent folders in place.
                Directory.Delete(eventsPath, true);

                // Walks up from the queue folder, removing each parent while it is still inside
                // the Dalrotia folder, including the Dalrotia folder itself; Delete without
                // recursion throws if a parent still holds other entries.
                for (DirectoryInfo uplockTelemetryFolder = Directory.GetParent(eventsPath);
                    uplockTelemetryFolder != null && uplockTelemetryFolder.FullName.StartsWith(dalrotia, StringComparison.OrdinalIgnoreCase);
                    uplockTelemetryFolder = uplockTelemetryFolder.Parent)
                {
                    // For the queue folder under Dalrotia\Telemetry, this removes Telemetry and
                    // then Dalrotia, and stops at the common application data folder because its
                    // path lacks the Dalrotia prefix.
                    uplockTelemetryFolder.Delete();
                }
            }
        }

        /// <summary>
        /// Sends the end event matching the recorded session action, marked as a crash with the
        /// exit code. The tracker's common properties come from the stored set, so the event
        /// carries the same common properties that were stored earlier.
        /// </summary>
        private static void SendMatchingEndEvent(int exitCode)
        {
            var registryFactory = new RegistryFactory(new Registry(new FakeLogger<Registry>()));
            ICommonDalrotiaRegistry commonDalrotiaRegistry = registryFactory.CreateCommonDalrotiaRegistry();
            IBootstrapperRegistry bootstrapperRegistry = registryFactory.CreateBootstrapperRegistry();
            var base64Serializer = new Base64Serializer(new FakeLogger<Base64Serializer>());
            var commonPropertiesStorage = new CommonPropertiesStorage(bootstrapperRegistry, base64Serializer);

            IDictionary<string, object> commonMixpanelProperties = commonPropertiesStorage.Load();

            // With no stored common properties nothing is sent, and no tracker is created.
            if (commonMixpanelProperties == null || !commonMixpanelProperties.Any())
            {
                return;
            }

            var commonPropertiesFactory = new PredefinedMixpanelCommonPropertiesFactory(commonPropertiesStorage);
            var environment = new EnvironmentWrapper();

            using (IEventTracker eventTracker = new EventTrackerFactory(
                new TrackingOptions(commonDalrotiaRegistry),
                commonPropertiesFactory,
                commonDalrotiaRegistry,
                new MixpanelLogger(new FakeLogger<MixpanelLogger>()),
                EventTrackerFactory.GetProductUnsentEventsPath(environment)).CreateTracker())
            {
                var fileSystemUtils = new FileSystemUtils(new FakeLogger<FileSystemUtils>());
                var runModeProvider = new RunModeProvider(new RestartStateHelper(commonDalrotiaRegistry, fileSystemUtils, new FakeLogger<RestartStateHelper>()));
                var programOptions = new ProgramOptions();
                var sessionInfoStorage = new SessionInfoStorage(runModeProvider, programOptions, commonDalrotiaRegistry, new FakeLogger<SessionInfoStorage>());

                if (!sessionInfoStorage.TryGet(out SessionInfo sessionInfo))
                {
                    // With no stored session nothing is tracked; the using block still disposes
                    // the tracker.
                    return;
                }

                eventTracker.EventTrackerEnabled = true;

                var matchingEndEventSender = new MatchingEndEventSender(eventTracker);

                // The session action picks the event name; an action with no mapping sends
                // nothing, and the false result is ignored.
                matchingEndEventSender.SendEndEvent(
                    sessionInfo.Action,
                    new Dictionary<string, object>
                    {
                        ["Type"] = "Crash",
                        ["Exit Code"] = exitCode
                    });
            }
        }

        /// <summary>
        /// Reads UnsentEventsTimeoutSeconds, defaulting to 300 seconds; a value of 60 gives a
        /// one-minute wait. Any failure while reading falls back to five minutes.
        /// </summary>
        private static TimeSpan GetUnsentEventsTimeout()
        {
            TimeSpan defaultTimeout = TimeSpan.FromMinutes(5);

            try
            {
                var registryFactory = new RegistryFactory(new Registry(new FakeLogger<Registry>()));
                ICommonDalrotiaRegistry commonDalrotiaRegistry = registryFactory.CreateCommonDalrotiaRegistry();
                return TimeSpan.FromSeconds(commonDalrotiaRegistry.Read("UnsentEventsTimeoutSeconds", (int)defaultTimeout.TotalSeconds));
            }
            catch
            {
                return defaultTimeout;
            }
        }

        /// <summary>
        /// Returns a new empty dictionary on each call, so trackers built with it add no common
        /// properties.
        /// </summary>
        private class EmptyPropertiesFactory : ICommonPropertiesFactory
        {
            public IDictionary<string, object> Create()
            {
                return new Dictionary<string, object>();
            }
        }
    }
}
