/*
 * Extension methods on IEventTracker that turn installer engine event arguments and the package
 * store into the flat argument lists the tracker takes. Each method reads fields from its
 * arguments and forwards them in one call, and nothing is kept between calls. The only derived
 * values are the three package-id lists sent before an install, the result label chosen at install
 * end and the download time rounded to tenths of a second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public static class EventTrackerExtensions
    {
        /// <summary>
        /// Sends three id arrays in this order: installed packages whose WhenInstalled is Skip,
        /// every installed package, then the packages planned for this run. ToArray runs each query
        /// at once, so the arrays show the store as it is at call time.
        /// </summary>
        public static void BeforeInstallAttempt(this IEventTracker tracker, StatefulPackageStore packages)
        {
            // Both planned collections are cast to PackageInfo so that Union can merge them into
            // one sequence. Union also drops items that PackageInfo's equality treats as
            // duplicates.
            tracker.BeforeInstallAttempt(
                packages.AllInstalled.Where(package => package.WhenInstalled == DeployAction.Skip)
                    .Select(package => package.PackageId).ToArray(),
                packages.AllInstalled.Select(package => package.PackageId).ToArray(),
                packages.ApplicationsToInstall.Cast<PackageInfo>().Union(packages.ExtensionsToSideLoad.Cast<PackageInfo>())
                    .Select(package => package.PackageId).ToArray()
            );
        }

        public static void InstallEnd(this IEventTracker tracker, EngineOperationFinishedEventArgs eventArgs, bool hadRestartOnFailure)
        {
            // Any result other than VerificationFailed is sent as its enum name. A verification
            // failure is instead labelled by the reason verification failed.
            string GetType(EngineOperationResult engineOperationResult, VerificationResult verificationResult)
            {
                if (engineOperationResult != EngineOperationResult.VerificationFailed)
                {
                    return engineOperationResult.ToString();
                }
                
                // For example, VerificationFailed with WebRequestFailed gives
                // "NoInternetConnection", and with NotEnoughFreeSpace it gives
                // "NotEnoughFreeSpace".
                switch (verificationResult)
                {
                    case VerificationResult.InvalidSignature:
                        return "SignatureVerificationFailed";
                    case VerificationResult.NotSupportedOs:
                        return "OsVerificationFailed";
                    case VerificationResult.NotSupportedCountry:
                        return "CountryVerificationFailed";
                    case VerificationResult.WebRequestFailed:
                        return "NoInternetConnection";
                    
                    case VerificationResult.NotEnoughFreeSpace:
                    case VerificationResult.AnotherSecurityAppInstalled:
                    case VerificationResult.SecurityProtocolNotInstalled:
                        return verificationResult.ToString();
                    
                    // Every unlisted verification result reports the same GeneralVerificationError
                    // name, so tracking cannot tell these results apart.
                    default:
                        return VerificationResult.GeneralVerificationError.ToString();
                }
            }
            
            tracker.InstallEnd(eventArgs.RestartRequired, GetType(eventArgs.EngineOperationResult, eventArgs.VerificationResult),
                hadRestartOnFailure, eventArgs.FailedComponentId);
        }

        /// <summary>
        /// Uninstall and repair send only the restart flag and the result name, and the
        /// verification result is dropped.
        /// </summary>
        public static void UninstallEnd(this IEventTracker tracker, EngineOperationFinishedEventArgs eventArgs)
        {
            tracker.UninstallEnd(eventArgs.RestartRequired, eventArgs.EngineOperationResult.ToString());
        }

        public static void RepairEnd(this IEventTracker tracker, EngineOperationFinishedEventArgs eventArgs)
        {
            tracker.RepairEnd(eventArgs.RestartRequired, eventArgs.EngineOperationResult.ToString());
        }

        /// <summary>
        /// Unlike install end, this forwards both result enums unconverted, together with the
        /// caller's component list.
        /// </summary>
        public static void MigrationEnd(this IEventTracker tracker, EngineOperationFinishedEventArgs eventArgs, string[] components)
        {
            tracker.MigrationEnd(eventArgs.RestartRequired, eventArgs.EngineOperationResult, eventArgs.VerificationResult, components);
        }

        public static void AvirastMigrationEnd(this IEventTracker tracker, EngineOperationFinishedEventArgs eventArgs)
        {
            tracker.AvirastMigrationEnd(eventArgs.RestartRequired, eventArgs.EngineOperationResult, eventArgs.VerificationResult);
        }

        /// <summary>
        /// The retry flag is read from args, while wasInitiallyInstalled comes from the caller. A
        /// null additionalProperties is forwarded as null.
        /// </summary>
        public static void ComponentInstallEnd(this IEventTracker tracker, OperationFinishedEventArgs args, bool wasInitiallyInstalled,
            IEnumerable<TrackingProperty> additionalProperties = null)
        {
            tracker.ComponentInstallEnd(args.PackageInfo.PackageId, args.OperationResult.ExitCode, args.OperationResult.Outcome.ToString(),
                args.OperationResult.IsRestartRequired, args.OperationResult.Errors, wasInitiallyInstalled, args.IsRetry, additionalProperties);
        }

        public static void ComponentInstallStart(this IEventTracker tracker, OperationEventArgs args, bool wasInitiallyInstalled, bool isRetry)
        {
            tracker.ComponentInstallStart(args.PackageInfo.PackageId, wasInitiallyInstalled, isRetry);
        }

        public static void TrackDownloadStarted(this IEventTracker tracker, DownloadStartedEventArgs args)
        {
            tracker.ComponentDownloadStart(args.PackageInfo.PackageId, args.DownloadSource);
        }

        /// <summary>
        /// Rounds the time to one decimal, so 12.34 s becomes 12.3. Only the Success state counts
        /// as success, and every other finished state is reported as a failure.
        /// </summary>
        public static void ComponentDownloadEnd(this IEventTracker tracker, DownloadFinishedEventArgs args)
        {
            var downloadSeconds = Math.Round(args.DownloadTime.TotalSeconds, 1);
            tracker.ComponentDownloadEnd(args.PackageInfo.PackageId, args.State == FinishedDownloadState.Success, downloadSeconds,
                args.BytesReceived, args.BytesTotal, args.DownloadSource);
        }

        public static void ComponentUninstallStart(this IEventTracker tracker, OperationEventArgs args)
        {
            tracker.ComponentUninstallStart(args.PackageInfo.PackageId);
        }

        public static void ComponentUninstallEnd(this IEventTracker tracker, OperationFinishedEventArgs args,
            IEnumerable<TrackingProperty> additionalProperties = null)
        {
            tracker.ComponentUninstallEnd(args.PackageInfo.PackageId, args.OperationResult.ExitCode, args.OperationResult.Outcome.ToString(),
                args.OperationResult.IsRestartRequired, additionalProperties);
        }

        /// <summary>
        /// Only the message is reported, so the stack trace and inner exceptions are not tracked.
        /// </summary>
        public static void UnhandledExceptionOccurred(this IEventTracker tracker, UnhandledExceptionEventArgs args)
        {
            var exception = (Exception)args.ExceptionObject;
            tracker.UnhandledExceptionOccurred(exception.Message);
        }
    }
}
