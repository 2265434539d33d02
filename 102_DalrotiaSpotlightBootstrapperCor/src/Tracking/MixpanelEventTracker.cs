/*
 * Builds the bootstrapper's Mixpanel telemetry tracker and forwards named events to it. The
 * constructor derives an "UnsentEvents" folder under the common application data folder and reads
 * a tracking token from an attribute on the configured tracking project. It also assembles a
 * dictionary of machine, install and session properties, and hands all three to a tracker factory.
 * That same property dictionary is serialized to base64 and written to the registry. The
 * dictionary is built once on first access and then reused by both consumers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Common.Mixpanel;
using DryIocAttributes;
using Environment = System.Environment;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{
  /// <summary>
  /// Registers this class with DryIoc as the implementation of IMixpanelEventTracker.
  /// </summary>
  [ExportEx(typeof(IMixpanelEventTracker))]
  public sealed class MixpanelEventTracker : IMixpanelEventTracker
  {

    #region Private Fields

    private readonly ITrackingOptions _trackingOptions;

    private readonly IDownloadSourceProvider _downloadSourceProvider;

    private readonly IBundleDetailsProvider _bundleIdProvider;

    private readonly IExperimentProvider _experimentProvider;

    private readonly IRunModeProvider _runModeProvider;

    private readonly IVersionHelper _versionHelper;

    private readonly IEnvironment _environment;

    private readonly IProgramOptions _programOptions;

    private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;

    private readonly IFrameworkVersionProvider _frameworkVersionProvider;

    private readonly ISessionInfoStorage _sessionInfoStorage;

    private readonly IProcessFactory _processFactory;

    private readonly IEventTracker _eventTracker;

    private readonly ICompatibilityModeProvider _compatibilityModeProvider;

    private readonly IBootstrapperVersion _bootstrapperVersion;

    /// <summary>
    /// Lazily filled cache behind CommonProperties; it stays null until that property is first
    /// read.
    /// </summary>
    private IDictionary<string, object> _commonProperties;

    #endregion

    #region Ctor

    public MixpanelEventTracker(
      ITrackingOptions trackingOptions, 
      IDownloadSourceProvider downloadSourceProvider, 
      IBundleDetailsProvider bundleIdProvider, 
      IExperimentProvider experimentProvider, 
      IRunModeProvider runModeProvider, 
      IVersionHelper versionHelper, 
      IEnvironment environment, 
      IProgramOptions programOptions, 
      ISha2AvailabilityProvider sha2AvailabilityProvider, 
      IFrameworkVersionProvider frameworkVersionProvider, 
      ISessionInfoStorage sessionInfoStorage, 
      IProcessFactory processFactory,
      ICommonDalrotiaRegistry registry,
      IBase64Serializer base64Serializer,
      ICompatibilityModeProvider compatibilityModeProvider,
      IBootstrapperVersion bootstrapperVersion
      )
    {
      _trackingOptions = trackingOptions;
      _downloadSourceProvider = downloadSourceProvider;
      _bundleIdProvider = bundleIdProvider;
      _experimentProvider = experimentProvider;
      _runModeProvider = runModeProvider;
      _versionHelper = versionHelper;
      _environment = environment;
      _programOptions = programOptions;
      _sha2AvailabilityProvider = sha2AvailabilityProvider;
      _frameworkVersionProvider = frameworkVersionProvider;
      _sessionInfoStorage = sessionInfoStorage;
      _processFactory = processFactory;
      _compatibilityModeProvider = compatibilityModeProvider;
      _bootstrapperVersion = bootstrapperVersion;

      var trackerFactory = new MixpanelEventTrackerFactory();
      var commonAppDataFolder = _environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
      // Aggregate folds the segments with Path.Combine from left to right, e.g.
      // C:\ProgramData\<CompanyName>\Telemetry\UnsentEvents.
      var unsentEventsFolder = new[] {commonAppDataFolder, ProductDefinitions.CompanyName, "Telemetry", "UnsentEvents"}.Aggregate(Path.Combine);
      // Reading CommonProperties here builds and caches the dictionary, so the registry write
      // below serializes the same instance.
      _eventTracker = trackerFactory.CreateTracker(unsentEventsFolder, GetTrackingToken(), _trackingOptions.TelemetryId, CommonProperties);
      _eventTracker.EventTrackerEnabled = true;

      // Stores the common properties under a fixed value name so they are available outside this
      // tracker.
      registry.Write("MixpanelCommonProperties", base64Serializer.SerializeObject(CommonProperties));
    }
    
    #endregion

    #region Interface Implementation

    public void TrackAsync(string eventName, IDictionary<string, object> additionalEventProperties = null)
    {
      // The optional property dictionary is passed through unchanged, null included.
      _eventTracker?.TrackAsync(eventName, additionalEventProperties);
    }

    public void Dispose()
    {
      ((IDisposable)_eventTracker)?.Dispose();
    }

    #endregion

    #region Internal

    internal string GetTrackingToken()
    {
      // The configured TrackingProject enum member must carry a MixpanelTrackingTokenAttribute;
      // otherwise the helper returns null and reading TrackingToken throws.
      return GetAttributeOfType<MixpanelTrackingTokenAttribute>(_trackingOptions.TrackingProject).TrackingToken;
    }

    internal IDictionary<string, object> CommonProperties => _commonProperties ?? (_commonProperties = GetCommonProperties());

    #endregion

    #region Private Helper

    /// <summary>
    /// Looks up the enum member by its name and returns its first attribute of type T, or null if
    /// it has none; inherited attributes are not searched.
    /// </summary>
    private static T GetAttributeOfType<T>(Enum enumVal) where T : Attribute
    {
      var type = enumVal.GetType();
      var memInfo = type.GetMember(enumVal.ToString());
      var attributes = memInfo[0].GetCustomAttributes(typeof (T), false);
      return (attributes.Length > 0) ? (T) attributes[0] : null;
    }

    /// <summary>
    /// Each provider is queried once, when the cache is first built, so the values are a snapshot
    /// taken at that moment. ToString(fieldCount: 3) keeps major.minor.build, e.g. 10.0.19045.
    /// </summary>
    private IDictionary<string, object> GetCommonProperties()
    {
      var properties = new Dictionary<string, object>
      {
        { "$os", "Windows" },
        { "$os_version", _versionHelper.GetOsVersion().ToString(fieldCount: 3) },
        { "Os Language", CultureInfo.InstalledUICulture.Name },
        { "Os Platform", _environment.Is64BitOperatingSystem ? "x64" : "x86" },
        { "Download Source", _downloadSourceProvider.GetDownloadSource() },
        { "Bundle ID", _bundleIdProvider.GetBundleId() },
        { "Bootstrapper Version", _bootstrapperVersion.ToString() },
        { "RunMode", _runModeProvider.RunMode },
        { "Silent", _programOptions.Silent },
        { "sha2_support", _sha2AvailabilityProvider.IsAvailable() },
        { ".NET Framework Version", _frameworkVersionProvider.GetInstalledVersion() },
        { "Session ID", _sessionInfoStorage.GetOrAdd().SessionId },
        { "Process ID", _processFactory.GetCurrent().Id},
        { "Compatibility Mode", _compatibilityModeProvider.GetCurrentProcessCompatibilityMode()}
      };

      // Dictionary.Add throws on a duplicate key; the experiment keys differ from every fixed key
      // above.
      foreach (var kvp in GetExperimentProperties())
      {
        properties.Add(kvp.Key, kvp.Value);
      }

      return properties;
    }

	/// <summary>
	/// Always yields exactly the two keys "ExperimentIds" and "ExperimentGroups", each holding a
	/// list. An experiment is recorded only when both its Id and Group are non-empty; otherwise
	/// both lists are empty. Example: Id "X" and Group "B" yield ["X"] and ["X.B"].
	/// </summary>
	private IEnumerable<KeyValuePair<string, object>> GetExperimentProperties()
	{
		var listOfExperiments = new List<string>();
		var listOfExperimentGroups = new List<string>();

		var experimentInfo = _experimentProvider.GetExperiment();
		if (!string.IsNullOrEmpty(experimentInfo.Id) && !string.IsNullOrEmpty(experimentInfo.Group))
		{
			listOfExperiments.Add(experimentInfo.Id);
			listOfExperimentGroups.Add($"{experimentInfo.Id}.{experimentInfo.Group}");
		}

		yield return new KeyValuePair<string, object>("ExperimentIds", listOfExperiments);
		yield return new KeyValuePair<string, object>("ExperimentGroups", listOfExperimentGroups);
	}

	#endregion
}
}
