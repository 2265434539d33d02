/*
 * Application delegate that builds the shared BundleDeployment at construction and runs a deferred
 * shutdown. The constructor registers the unhandled-exception handler, logs and tracks the start,
 * then resolves the bundle and creates the deployment. The view controller later reads that
 * deployment through the BundleDeployment property. Bundle resolution tries the backend with a
 * 5-second TimeoutAfter and falls back to the offline resolver when no bundle id is given or when
 * anything throws. At quit, ApplicationShouldTerminate answers Later; work queued on the thread
 * pool then returns to the main thread to stop the deployment, send the end event, dispose and
 * confirm termination.
 */
using AppKit;
using Foundation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Dalrotia.Connect.Installer.Deployment.Bundle;
using Dalrotia.Connect.Installer.Deployment;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.OeBackend;
using Dalrotia.Connect.Installer.Package;
using Dalrotia.Connect.Installer.REST;
using Dalrotia.Connect.Installer.Security;
using Dalrotia.Connect.Installer.Telemetry;

namespace Dalrotia.Connect.Installer {
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate {
        /// <summary>
        /// Created once in the constructor and read by ViewController through the BundleDeployment
        /// property, so it exists before any view is built.
        /// </summary>
        private readonly BundleDeployment bundleDeployment;

        public AppDelegate() {
            // Registered before the bundle is resolved, so an exception from the later steps that
            // goes unhandled still reaches the handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            LogApplicationStart();
            // Blocks until the online resolver answers, the timeout hits or the offline fallback
            // runs.
            bundleDeployment = CreateBundleDeployment();
        }

        public BundleDeployment BundleDeployment {
            get { return bundleDeployment; }
        }

        public override void DidFinishLaunching(NSNotification notification) {
            CurrentViewId = ViewId.Start;
        }

        public override void WillTerminate(NSNotification notification) {
        }

        /// <summary>
        /// Returning Later keeps the process alive until TerminateApplication calls
        /// ReplyToApplicationShouldTerminate(true); the queued item returns at once to the main
        /// thread for the shutdown work.
        /// </summary>
        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) {
            ThreadPool.QueueUserWorkItem(o => {
                TerminateApplication(sender);
            });
            return NSApplicationTerminateReply.Later;
        }

        /// <summary>
        /// Closing the last window starts termination, so it also goes through the deferred
        /// shutdown in ApplicationShouldTerminate.
        /// </summary>
        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) {
            return true;
        }

        /// <summary>
        /// Set by ViewController.OnViewSwitch on each view change; read at termination to name the
        /// last view in the end event.
        /// </summary>
        public ViewId CurrentViewId { get; set; }

        private void LogApplicationStart() {
            Logger.Instance.Info($"Application start. Version: {PackageInfo.Current.Version}, HardwareId: {OsInfo.PlatformUUID32Characters}");

            // Only whether a custom token is present is reported, as "yes" or "no".
            Telemetry.Tracker.Instance.TrackEventAsync("Connect Installer Start", new Dictionary<string, object> {
                { "Custom Token", string.IsNullOrEmpty(PackageInfo.Current.Token) ? "no" : "yes"}
            });
        }

        private BundleInfo ResolveBundle(string bundleId) {
            // A null or empty bundle id skips the backend and goes straight to the offline
            // resolver with that same id.
            if (string.IsNullOrEmpty(bundleId)) {
                return OfflineBundleResolver.ResolveBundle(bundleId);
            }

            var stopwatch = BundleResolvingStopwatch.StartNew();
            try {
                var resolver = new OnlineBundleResolver(BackendApi.Instance);
#pragma warning disable CS0612 // Type or member is obsolete
                // Task.Run plus .Result blocks the calling thread; a failure or timeout surfaces
                // as an exception, usually an AggregateException, which the catch below handles.
                var bundleResolverResult = Task.Run(() => resolver.ResolveBundleAsync(bundleId).TimeoutAfter(TimeSpan.FromSeconds(5))).Result;
#pragma warning restore CS0612 // Type or member is obsolete
                stopwatch.ReportTime();
                var converter = new OnlineBundleResolverResultConverter(new AppInfoCreator());
                return converter.ToBundleInfo(bundleResolverResult);
            } catch (Exception exception) {
                stopwatch.ReportTime(exception);
                Logger.Instance.Warn($"Unable to resolve bundle on the backend ({exception.Message}), fallback to hardcoded bundle resolver.");
                return OfflineBundleResolver.ResolveBundle(bundleId);
            }
        }

        /// <summary>
        /// Without a token, events go only to telemetry; with a token, a composite also reports
        /// them to the backend.
        /// </summary>
        private static IDeploymentTracker CreateDeploymentTracker() {
            if (string.IsNullOrEmpty(PackageInfo.Current.Token)) {
                return new DeploymentTracker(Tracker.Instance);
            }

            return new CompositeDeploymentTracker(
                new DeploymentTracker(Tracker.Instance),
                new BackendDeploymentTracker(BackendApi.Instance));
        }

        private BundleDeployment CreateBundleDeployment() {
            var bundleInfo = ResolveBundle(PackageInfo.Current.BundleId);

            var isWithCustomLicenseToken = !string.IsNullOrEmpty(PackageInfo.Current.Token);

            // notInstalledApps keeps only products not yet installed, while licensedPaidApps holds
            // every paid product, installed or not, and stays empty without a custom token; both
            // set up the progress calculator.
            var notInstalledApps = bundleInfo.Products.Where(product => !product.IsInstalled()).Select(p => p.Prototype).ToList();
            var licensedPaidApps = isWithCustomLicenseToken ? bundleInfo.Products.Where(p => p.LicenseType == LicenseType.Paid).Select(p => p.Prototype).ToList() : new List<AppPrototype>();
            var deploymentProgress = new BundleDeploymentProgressCalculator(new DeploymentProgressSettings(notInstalledApps, licensedPaidApps));

            var productDeploymentFactory = new ProductDeploymentFactory(new PackageSignatureChecker(), AuthorizationContext.Instance, CreateDeploymentTracker());
            return new BundleDeployment(bundleInfo, deploymentProgress, productDeploymentFactory);
        }

        private Dictionary<string, object> GetConnectInstallEndEventParameters() {
            var mixpanelView = GetMixpanelView();
            // Example: view "Complete" or "Skipped" gives Type "Success"; any other value, null
            // included, gives "Cancel" because static string.Equals accepts null.
            string endType = string.Equals(mixpanelView, "Complete") || string.Equals(mixpanelView, "Skipped") ? "Success" : "Cancel";
            return new Dictionary<string, object> {
                { "Type", endType },
                { "View", mixpanelView },
            };
        }

        private string GetMixpanelView() {
            // Reads MixpanelView from the ViewConfigurationAttribute on the current ViewId member.
            var attribute = CurrentViewId.GetAttribute<ViewConfigurationAttribute>();
            return attribute.MixpanelView;
        }

        private void TerminateApplication(NSApplication application) {
            // Order matters: the deployment is stopped before the end event, and is disposed only
            // after the event is sent. The reply that lets the app exit comes last.
            InvokeOnMainThread(() => {
                bundleDeployment.Stop();

                // Sent synchronously so the event goes out before the termination reply lets the
                // process exit.
                Telemetry.Tracker.Instance.TrackEventSync("Connect Installer End", GetConnectInstallEndEventParameters());

                bundleDeployment.Dispose();
                application.ReplyToApplicationShouldTerminate(true);
                Logger.Instance.Info("Application end");
            });
        }

        /// <summary>
        /// Logs the exception and sends an error event synchronously; it does not stop the process.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            var exception = (Exception)e.ExceptionObject;
            Logger.Instance.Fatal($"Unhandled exception occurred: {exception}");

            Telemetry.Tracker.Instance.TrackEventSync("Connect Installer Error", new Dictionary<string, object> {
                { "Error Message", "Unhandled Exception." },
                { "Exception Message", exception.Message },
                { "Exception Stack Trace", exception.StackTrace },
                { "Inner Exception Message", exception.InnerException?.Message }
            });
        }
    }
}
