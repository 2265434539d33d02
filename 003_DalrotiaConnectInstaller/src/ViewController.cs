/*
 * Shows the installer UI as local HTML pages in a WebView and switches pages as the bundle
 * deployment changes state. Each ViewId carries a ViewConfigurationAttribute that names the native
 * controller for that page. SwitchView creates that controller, exposes it together with a
 * ResourcesCatalog to page script as window.ViewController and window.Catalog, and loads the page.
 * WebKit clears a frame's script window object when a page loads, so the frame-load callback
 * exposes the current controller again each time. Deployment state events are moved to the main
 * thread before they are mapped to a view.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using Dalrotia.Connect.Installer.Controller;
using Dalrotia.Connect.Installer.Deployment;
using Dalrotia.Connect.Installer.Deployment.Bundle;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.OeBackend;
using Dalrotia.Connect.Installer.REST;
using Dalrotia.Connect.Installer.Security;
using Dalrotia.Connect.Installer.Telemetry;
using WebKit;

namespace Dalrotia.Connect.Installer {
    [Register("ViewController")]
    public class ViewController : NSViewController, IWebFrameLoadDelegate {
        /// <summary>
        /// The controller object now exposed to page script; kept so it can be exposed again after
        /// the window object is cleared.
        /// </summary>
        private NSObject currentViewController;
        /// <summary>
        /// Last view passed to SwitchView; a repeat request for the same id is ignored.
        /// </summary>
        private ViewId currentViewId;
        private readonly ViewResolver viewResolver;
        private readonly ResourcesCatalog catalog = new ResourcesCatalog();

        public ViewController(IntPtr handle) : base(handle) {
            // Reaches AppDelegate through the shared application, so the delegate must already
            // have built its BundleDeployment.
            viewResolver = new ViewResolver(AppDelegate.BundleDeployment.Bundle);
        }

        private AppDelegate AppDelegate {
            // Null if the application delegate is not an AppDelegate.
            get { return NSApplication.SharedApplication.Delegate as AppDelegate; }
        }

        [Export("webView:didClearWindowObject:forFrame:")]
        public void ClearedWindowObject(WebView webView, WebScriptObject windowObject, WebFrame forFrame) {
            AssignViewController(currentViewController);
        }

        public override void ViewDidLoad() {
            // State changes are moved to the main thread because SwitchView drives the WebView.
            AppDelegate.BundleDeployment.DeploymentStateChanged += (sender, e) => {
                InvokeOnMainThread(() => {
                    OnAppDeploymentStateChanged(e);
                });
            };

            webView.UIGetContextMenuItems = (sender, forElements, defaultItems) => null; // HACK: Remove web view context menu.
            webView.DrawsBackground = false;
            webView.FrameLoadDelegate = this;
            webView.PolicyDelegate = new UiWebPolicyDelegate(new UriHandler());

            SwitchView(ViewId.Start);
        }

        private void AssignViewController(NSObject viewController) {
            currentViewController = viewController;
            // The keys become the global names ViewController and Catalog in page script.
            webView.WindowScriptObject.SetValueForKey(viewController, new NSString(@"ViewController"));
            webView.WindowScriptObject.SetValueForKey(catalog, new NSString(@"Catalog"));
        }

        private void OnAppDeploymentStateChanged(ProductDeploymentProgressEventArgs args) {
            var viewId = GetViewIdByDeploymentState(args.AppDeploymentState);
            SwitchView(viewId);
        }

        public void SwitchView(ViewId viewId) {
            // Because of this guard, several states that map to one view, such as Started,
            // Downloading and Installing all mapping to Progress, do not reload the page or create
            // a new controller.
            if (viewId == currentViewId) {
                return;
            }

            currentViewId = viewId;
            var attribute = viewId.GetAttribute<ViewConfigurationAttribute>();
            // The controller is assigned before the page request, so it is in place when the
            // window-object callback fires during the load.
            AssignViewController(GetViewController(attribute.ViewControllerType));
            var viewPageFile = viewResolver.GetViewPageFile(viewId);

            webView.MainFrame.LoadRequest(CreateUrlRequest(viewPageFile));
            Logger.Instance.Debug($"UI load view {viewId} -> {viewPageFile}");

            OnViewSwitch(viewId);
        }

        /// <summary>
        /// Each call creates a new controller instance for the requested type; any type not listed
        /// throws ArgumentException.
        /// </summary>
        private NSObject GetViewController(Type viewControllerType) {
            if (viewControllerType == typeof(WelcomePageViewController)) {
                var deviceUpdater = new DeviceUpdater(BackendApi.Instance);
                var userUpdater = new UserUpdater();
                return new WelcomePageViewController(
                    AppDelegate.BundleDeployment,
                    deviceUpdater,
                    userUpdater,
                    AuthorizationContext.Instance);
            }

            if (viewControllerType == typeof(DeploymentProgressViewController)) {
                return new DeploymentProgressViewController(AppDelegate.BundleDeployment);
            }

            if (viewControllerType == typeof(DeploymentSucceededViewController)) {
                return new DeploymentSucceededViewController(new OpenActionHandler(), AppDelegate.BundleDeployment);
            }

            if (viewControllerType == typeof(DeploymentFailedViewController)) {
                // Gets the product deployment that is current at the moment the view switches.
                return new DeploymentFailedViewController(AppDelegate.BundleDeployment.CurrentProductDeployment);
            }

            throw new ArgumentException (@"viewControllerType unknown" + viewControllerType);
        }

        /// <summary>
        /// ApplyLicenseFailed still leads to the success view and Canceled stays on Progress; any
        /// state not listed throws.
        /// </summary>
        private ViewId GetViewIdByDeploymentState(ProductDeploymentState state) {
            switch (state) {
                case ProductDeploymentState.Started:
                case ProductDeploymentState.Downloading:
                case ProductDeploymentState.Installing:
                case ProductDeploymentState.ApplyLicense:
                case ProductDeploymentState.Canceled:
                    return ViewId.Progress;
                case ProductDeploymentState.ApplyLicenseFailed:
                case ProductDeploymentState.LicenseApplied:
                case ProductDeploymentState.Finished:
                    return ViewId.FinishSuccess;
                case ProductDeploymentState.DownloadFailed:
                case ProductDeploymentState.InstallationFailed:
                    return ViewId.FinishError;
                case ProductDeploymentState.Skipped:
                    return ViewId.FinishSkipped;
                case ProductDeploymentState.NotStarted:
                    return ViewId.Start;
                default:
                    throw new Exception(@"No view defined for state: " + state);
            }
        }

        private NSUrlRequest CreateUrlRequest(string pageFileName) {
            // Example: page file p becomes ResourcePath/Ui/p, with characters such as spaces
            // percent-escaped before the NSUrl is built.
            return new NSUrlRequest(new NSUrl(Uri.EscapeUriString(Path.Combine(NSBundle.MainBundle.ResourcePath, "Ui/" + pageFileName))));
        }

        private void OnViewSwitch(ViewId viewId) {
            AppDelegate.CurrentViewId = viewId;
            // Keeps AppDelegate.CurrentViewId in step for the end event, and brings the app to the
            // front only for the Start and FinishSuccess views.
            if (viewId == ViewId.FinishSuccess ||  viewId == ViewId.Start) {
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            }
        }

        [Outlet]
        private WebView webView { get; set; }

        private void ReleaseDesignerOutlets() {
            if (webView != null) {
                webView.Dispose();
                webView = null;
            }
        }
    }

    /// <summary>
    /// Placed on ViewId members: SwitchView reads ViewControllerType, and AppDelegate reads
    /// MixpanelView to name the view in its end event.
    /// </summary>
    public class ViewConfigurationAttribute : Attribute {
        public ViewConfigurationAttribute() {}

        public ViewConfigurationAttribute(String pageFile, Type viewControllerType) {
            ViewControllerType = viewControllerType;
            PageFile = pageFile;
        }

        public String PageFile { get; set; }
        public Type ViewControllerType { get; set; }
        public string MixpanelView { get; set; }
    }
}
