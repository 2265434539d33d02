// The first commit calls the engine's IEventTracker but has no implementation;
// this one sends each event to Mixpanel (named after the method, its arguments as properties).
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using DryIocAttributes;
using MixpanelTracker = Dalrotia.Common.Mixpanel.IEventTracker;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{
    /// <summary>
    /// Registered with DryIoc as the engine's IEventTracker. Each public method becomes one
    /// Mixpanel call, with a fixed event name and the method's arguments as properties. Nothing is
    /// sent until AllowTracking has run.
    /// </summary>
    [ExportEx(typeof(IEventTracker))]
    public sealed class BootstrapperEventTracker : IEventTracker
    {
        /// <summary>
        /// Receives every event; this class only builds names and property maps and never reads
        /// anything back from it.
        /// </summary>
        private readonly MixpanelTracker _mixpanel;
        /// <summary>
        /// Starts false, so events raised before AllowTracking are dropped rather than held and
        /// sent later; no member sets it back to false.
        /// </summary>
        private bool _allowed;

        public BootstrapperEventTracker(MixpanelTracker mixpanel) { _mixpanel = mixpanel; }

        /// <summary>
        /// Builds the map with ToDictionary, so two entries with the same key throw
        /// ArgumentException instead of one replacing the other. A string[] value becomes a comma
        /// list, so ["a","b"] is sent as "a,b". A null array fails the type test and goes out as
        /// null, and every other value is passed on unchanged.
        /// </summary>
        private void Track(string name, params (string Key, object Value)[] properties)
        {
            // Read on every call, so AllowTracking takes effect from the next event on.
            if (_allowed)
                _mixpanel.TrackAsync(name, properties.ToDictionary(p => p.Key, p => p.Value is string[] list ? string.Join(",", list) : p.Value));
        }

        /// <summary>
        /// Lets pair sequences reuse the tuple path above, including its array joining; a null
        /// sequence sends the event with no properties instead of throwing.
        /// </summary>
        private void Track(string name, IEnumerable<KeyValuePair<string, object>> properties) =>
            Track(name, properties?.Select(p => (p.Key, p.Value)).ToArray() ?? new (string, object)[0]);

        /// <summary>
        /// Maps extra TrackingProperty items to name/value pairs and treats null as an empty list,
        /// so callers may pass none.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, object>> Of(IEnumerable<TrackingProperty> properties) =>
            properties?.Select(p => new KeyValuePair<string, object>(p.Name, p.Value)) ?? Enumerable.Empty<KeyValuePair<string, object>>();

        /// <summary>
        /// The chained assignment first sets the Mixpanel tracker's own switch to true and then
        /// copies that assigned value into _allowed, so both gates open together.
        /// </summary>
        public void AllowTracking() => _allowed = _mixpanel.EventTrackerEnabled = true;
        public void InstallStart() => Track("InstallStart");
        public void InstallEnd(bool restartRequired, string result, bool hadRestartOnFailure, string failedComponentId) =>
            Track("InstallEnd", ("restartRequired", restartRequired), ("result", result), ("hadRestartOnFailure", hadRestartOnFailure), ("failedComponentId", failedComponentId));
        public void BeforeInstallAttempt(string[] skippedComponents, string[] installedComponents, string[] componentsToInstall) =>
            Track("BeforeInstallAttempt", ("skipped", skippedComponents), ("installed", installedComponents), ("toInstall", componentsToInstall));
        public void UninstallStart() => Track("UninstallStart");
        public void UninstallEnd(bool restartRequired, string result) => Track("UninstallEnd", ("restartRequired", restartRequired), ("result", result));
        public void RepairEnd(bool restartRequired, string result) => Track("RepairEnd", ("restartRequired", restartRequired), ("result", result));
        /// <summary>
        /// Both results go out as their ToString text; the components array is joined by Track like
        /// any other string[].
        /// </summary>
        public void MigrationEnd(bool restartRequired, EngineOperationResult result, VerificationResult verificationResult, string[] components) =>
            Track("MigrationEnd", ("restartRequired", restartRequired), ("result", result.ToString()), ("verification", verificationResult.ToString()), ("components", components));
        public void AvirastMigrationStart() => Track("AvirastMigrationStart");
        public void AvirastMigrationEnd(bool restartRequired, EngineOperationResult result, VerificationResult verificationResult) =>
            Track("AvirastMigrationEnd", ("restartRequired", restartRequired), ("result", result.ToString()), ("verification", verificationResult.ToString()));
        /// <summary>
        /// A null source is sent as a null property rather than causing an exception.
        /// </summary>
        public void ComponentDownloadStart(string componentId, Uri downloadSource) => Track("ComponentDownloadStart", ("componentId", componentId), ("source", downloadSource?.ToString()));
        public void ComponentDownloadEnd(string componentId, bool success, double downloadSeconds, long bytesReceived, long bytesTotal, Uri downloadSource) =>
            Track("ComponentDownloadEnd", ("componentId", componentId), ("success", success), ("seconds", downloadSeconds), ("bytesReceived", bytesReceived), ("bytesTotal", bytesTotal), ("source", downloadSource?.ToString()));
        public void ComponentInstallStart(string componentId, bool wasInitiallyInstalled, bool isRetry) =>
            Track("ComponentInstallStart", ("componentId", componentId), ("wasInitiallyInstalled", wasInitiallyInstalled), ("isRetry", isRetry));
        /// <summary>
        /// Errors are joined here, so a null array becomes an empty string rather than the null
        /// Track would pass on. The extra properties come after the fixed keys, so an extra named
        /// like a fixed key (for example "outcome") makes ToDictionary throw.
        /// </summary>
        public void ComponentInstallEnd(string componentId, int exitCode, string outcome, bool restartRequired, string[] errors, bool wasInitiallyInstalled, bool isRetry, IEnumerable<TrackingProperty> additionalProperties) =>
            Track("ComponentInstallEnd", new Dictionary<string, object> { ["componentId"] = componentId, ["exitCode"] = exitCode, ["outcome"] = outcome, ["restartRequired"] = restartRequired,
                ["errors"] = string.Join(",", errors ?? new string[0]), ["wasInitiallyInstalled"] = wasInitiallyInstalled, ["isRetry"] = isRetry }.Concat(Of(additionalProperties)));
        public void ComponentUninstallStart(string componentId) => Track("ComponentUninstallStart", ("componentId", componentId));
        /// <summary>
        /// Extra property names must differ from the four fixed keys here, for the same
        /// duplicate-key reason.
        /// </summary>
        public void ComponentUninstallEnd(string componentId, int exitCode, string outcome, bool restartRequired, IEnumerable<TrackingProperty> additionalProperties) =>
            Track("ComponentUninstallEnd", new Dictionary<string, object> { ["componentId"] = componentId, ["exitCode"] = exitCode, ["outcome"] = outcome, ["restartRequired"] = restartRequired }.Concat(Of(additionalProperties)));
        public void ComponentUpdateStart(string componentId, string oldVersion, string newVersion) => Track("ComponentUpdateStart", ("componentId", componentId), ("oldVersion", oldVersion), ("newVersion", newVersion));
        /// <summary>
        /// Forwards caller-built properties unchanged; an IDictionary is a sequence of pairs, so
        /// this takes the second Track overload, and null sends the event with no properties.
        /// </summary>
        public void ComponentUpdateEnd(IDictionary<string, object> properties) => Track("ComponentUpdateEnd", properties);
        public void ComponentSideload(string componentId) => Track("ComponentSideload", ("componentId", componentId));
        public void AppSignatureError(string error, string trustCheckResult, string lastWin32Error, string filePath) =>
            Track("AppSignatureError", ("error", error), ("trustCheckResult", trustCheckResult), ("lastWin32Error", lastWin32Error), ("filePath", filePath));
        /// <summary>
        /// The ids reach Mixpanel as one comma-separated string.
        /// </summary>
        public void OperationHanging(string[] stuckTaskIds) => Track("OperationHanging", ("stuckTaskIds", stuckTaskIds));
        public void UnhandledExceptionOccurred(string message) => Track("UnhandledExceptionOccurred", ("message", message));
        public void ButtonClick(string buttonName) => Track("ButtonClick", ("button", buttonName));
        /// <summary>
        /// The state is sent as its ToString text.
        /// </summary>
        public void ToggleButtonClick(string buttonName, ToggleButtonState state) => Track("ToggleButtonClick", ("button", buttonName), ("state", state.ToString()));
        public void AfterInstallPageShown(bool isShown) => Track("AfterInstallPageShown", ("isShown", isShown));
        public void UninstallFeedback(string reasonId, int reasonIndex, string comments) => Track("UninstallFeedback", ("reasonId", reasonId), ("reasonIndex", reasonIndex), ("comments", comments));
        public void FallbackUpdaterInstall(string result) => Track("FallbackUpdaterInstall", ("result", result));
        public void FallbackUpdaterUninstall(string result) => Track("FallbackUpdaterUninstall", ("result", result));
        public void LaunchingUi(string arguments) => Track("LaunchingUi", ("arguments", arguments));
        public void UiLaunched(string arguments, string launchMode) => Track("UiLaunched", ("arguments", arguments), ("launchMode", launchMode));
        /// <summary>
        /// Like ComponentUpdateEnd, these two forward caller-built maps as they are.
        /// </summary>
        public void MigrationToolError(IDictionary<string, object> properties) => Track("MigrationToolError", properties);
        public void WscAntivirusProviders(IDictionary<string, object> properties) => Track("WscAntivirusProviders", properties);
        public void ThirdPartyAntivirus() => Track("ThirdPartyAntivirus");
    }
}
