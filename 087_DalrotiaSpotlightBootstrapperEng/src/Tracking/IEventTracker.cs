// The first commit calls this tracker throughout but does not declare it.
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Tracking
{
    /// <summary>
    /// This is the state passed to ToggleButtonClick alongside the button name.
    /// </summary>
    public enum ToggleButtonState { Off, On }

    /// <summary>The bootstrapper's telemetry events, one method per event.</summary>
    public interface IEventTracker
    {
        void AllowTracking();
        void InstallStart();
        /// <summary>
        /// The result is a plain string here, while MigrationEnd and AvirastMigrationEnd take typed
        /// EngineOperationResult and VerificationResult values. hadRestartOnFailure and
        /// failedComponentId describe the failing component, if any.
        /// </summary>
        void InstallEnd(bool restartRequired, string result, bool hadRestartOnFailure, string failedComponentId);
        /// <summary>
        /// This takes three component id lists describing how the components are split before an
        /// install attempt.
        /// </summary>
        void BeforeInstallAttempt(string[] skippedComponents, string[] installedComponents, string[] componentsToInstall);
        void UninstallStart();
        void UninstallEnd(bool restartRequired, string result);
        void RepairEnd(bool restartRequired, string result);
        void MigrationEnd(bool restartRequired, EngineOperationResult result, VerificationResult verificationResult, string[] components);
        void AvirastMigrationStart();
        void AvirastMigrationEnd(bool restartRequired, EngineOperationResult result, VerificationResult verificationResult);
        void ComponentDownloadStart(string componentId, Uri downloadSource);
        /// <summary>
        /// This is paired with ComponentDownloadStart through componentId and downloadSource. The
        /// seconds and the received and total byte counts describe the transfer whether or not it
        /// succeeded.
        /// </summary>
        void ComponentDownloadEnd(string componentId, bool success, double downloadSeconds, long bytesReceived, long bytesTotal, Uri downloadSource);
        void ComponentInstallStart(string componentId, bool wasInitiallyInstalled, bool isRetry);
        /// <summary>
        /// wasInitiallyInstalled and isRetry repeat the values given to ComponentInstallStart.
        /// additionalProperties carries extra TrackingProperty values beyond the fixed ones.
        /// </summary>
        void ComponentInstallEnd(string componentId, int exitCode, string outcome, bool restartRequired, string[] errors,
            bool wasInitiallyInstalled, bool isRetry, IEnumerable<TrackingProperty> additionalProperties);
        void ComponentUninstallStart(string componentId);
        void ComponentUninstallEnd(string componentId, int exitCode, string outcome, bool restartRequired, IEnumerable<TrackingProperty> additionalProperties);
        void ComponentUpdateStart(string componentId, string oldVersion, string newVersion);
        /// <summary>
        /// Unlike the start event, this takes a raw property dictionary, as MigrationToolError and
        /// WscAntivirusProviders also do.
        /// </summary>
        void ComponentUpdateEnd(IDictionary<string, object> properties);
        void ComponentSideload(string componentId);
        void AppSignatureError(string error, string trustCheckResult, string lastWin32Error, string filePath);
        void OperationHanging(string[] stuckTaskIds);
        void UnhandledExceptionOccurred(string message);
        void ButtonClick(string buttonName);
        void ToggleButtonClick(string buttonName, ToggleButtonState state);
        void AfterInstallPageShown(bool isShown);
        void UninstallFeedback(string reasonId, int reasonIndex, string comments);
        void FallbackUpdaterInstall(string result);
        void FallbackUpdaterUninstall(string result);
        void LaunchingUi(string arguments);
        void UiLaunched(string arguments, string launchMode);
        void MigrationToolError(IDictionary<string, object> properties);
        void WscAntivirusProviders(IDictionary<string, object> properties);
        void ThirdPartyAntivirus();
    }
}
