/*
 * Drives the web progress page during a bundle deployment. The constructor subscribes to
 * DeploymentStateChanged, keeps only progress states and hands each event to RefreshView on the
 * main thread. RefreshView rebuilds the shared label and pushes it, with the total progress, to
 * the page through the script callback that the page registered. The page also pulls the bundle
 * name, a JSON list of products and the current label through the exported getters. The label
 * field is the state these paths share: the constructor seeds it, RefreshView overwrites it and
 * GetProgressLabel reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppKit;
using Dalrotia.FileDownloader;
using Foundation;
using ObjCRuntime;
using WebKit;

using Dalrotia.Connect.Installer.Deployment;
using Dalrotia.Connect.Installer.Deployment.Bundle;
using Dalrotia.Connect.Installer.Extensions;

namespace Dalrotia.Connect.Installer.Controller
{
    public class DeploymentProgressViewController : NSObject
    {
        /// <summary>
        /// Holds the last text built for the progress bar, so a page that asks through
        /// GetProgressLabel gets the same text that was last pushed by event.
        /// </summary>
        private string label = string.Empty;
        /// <summary>
        /// Set only by RegisterMessageCallback, and FireJsEvent skips the script call while it is
        /// still null.
        /// </summary>
        private WebScriptObject messageCallback;
        private BundleDeployment bundleDeployment;
        
        public DeploymentProgressViewController(BundleDeployment bundleDeployment)
        {
            this.bundleDeployment = bundleDeployment;

            // The event may be raised off the main thread, so label updates and web calls are
            // moved onto the main thread. States that IsProgress rejects never reach the view.
            this.bundleDeployment.DeploymentStateChanged += (sender, e) =>
            {
                if (!e.AppDeploymentState.IsProgress())
                    return;
                InvokeOnMainThread(() =>
                {
                    RefreshView(e);
                });
            };
			
            // If the current product is already applying its license when the page opens, the
            // initial label shows license text at progress 0. In every other state it shows the
            // pending-download text.
            if (bundleDeployment.CurrentProductDeployment.CurrentState == ProductDeploymentState.ApplyLicense)
            {
                label = CreateApplyLicenseInfoText(bundleDeployment.CurrentProductDeployment.ProductInfo, 0);
            }
            else
            {
                label = Resources.ProgressBarTitleDownloadPending;
            }
        }
		
		[Export("isSelectorExcludedFromWebScript:")]
		public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
		{
			var selectorName = aSelector.Name;
			// The trailing colon in "RegisterMessageCallback:" matches the one-argument selector,
			// and the other three names take no argument.
			if (selectorName == "RegisterMessageCallback:" ||
				selectorName == "GetBundleName"||
				selectorName == "GetAppsAsJson"	||
				selectorName == "GetProgressLabel")
			{
				return false;
			}

			return true;
		}

        [Export("RegisterMessageCallback:")]
        public void RegisterMessageCallback(NSObject callback)
        {
            // The page passes a script object, and the hard cast throws InvalidCastException if
            // anything else arrives.
            messageCallback = (WebScriptObject)callback;
        }

		[Export("GetBundleName")]
		public string GetBundleName()
		{
			return bundleDeployment.Bundle.Name;
		}

        [Export("GetProgressLabel")]
        public string GetProgressLabel()
        {
            return label;
        }

		[Export("GetAppsAsJson")]
		public string GetAppsAsJson()
		{
            // Values are escaped as JSON string content, so quotes, backslashes and line breaks in
            // product text keep the output valid.
            var appInfo = bundleDeployment.Bundle.Products;

            StringBuilder jsonBuilder = new StringBuilder();
            jsonBuilder.Append('[');

            // A comma is written only between items, so two products give "[{...},{...}]" and no
            // products give "[]".
            for (var i = 0; i < appInfo.Count; i++)
            {
                jsonBuilder.Append($"{{\"Icon\": \"{appInfo[i].IconGrey.EscapeJson()}\", \"MarketingText\":\"{appInfo[i].Marketingtext.EscapeJson()}\", \"Name\":\"{appInfo[i].DisplayName.EscapeJson()}\"}}");
                if (i < appInfo.Count - 1)
                {
                    jsonBuilder.Append(',');
                }
            }
            jsonBuilder.Append(']');

			return jsonBuilder.ToString();
		}
		
        private void RefreshView(ProductDeploymentProgressEventArgs deploymentProgressEventArgs)
        {
            Console.WriteLine($"{deploymentProgressEventArgs.AppDeploymentState} {deploymentProgressEventArgs.TotalProgress}");

            var progress = deploymentProgressEventArgs.Progress;
            var state = deploymentProgressEventArgs.AppDeploymentState;

            if (state == ProductDeploymentState.Downloading)
            {
                // During download, the label changes only when the event carries download details,
                // and otherwise the previous text stays.
                if (deploymentProgressEventArgs is ProductDeploymentProgressEventArgs<DownloadFileProgressChangedArgs> productDeploymentProgressArgs)
                {
                    label = CreateDownloadInfoText(productDeploymentProgressArgs.ExtraInfo, productDeploymentProgressArgs.ProductInfo);
                }

            }
            else if (state == ProductDeploymentState.Installing)
            {
                label = CreateInstallingInfoText(deploymentProgressEventArgs.ProductInfo, progress);
            }
            else if (state == ProductDeploymentState.ApplyLicense)
            {
                label = CreateApplyLicenseInfoText(deploymentProgressEventArgs.ProductInfo, deploymentProgressEventArgs.Progress);
            }

            // The event fires for every progress state, so the bar's total progress moves even
            // when the label text is unchanged.
            const string eventName = "deploymentStateChange";
            FireJsEvent(eventName, new Dictionary<string, object>
            {
                { "label", label },
                { "progress", deploymentProgressEventArgs.TotalProgress }
            });
        }

        private double ConvertToMB(double bytes)
        {
            // For example, 5,242,880 bytes become 5.0 MB.
            return bytes / 1024d / 1024d;
        }

        private string CreateDownloadInfoText(DownloadFileProgressChangedArgs downloadInfo, IProductInfo productInfo)
        {
            var timeLeft = downloadInfo?.RemainingTime;
            // The format arguments are received MB at index 0, total MB at index 1 and product
            // display name at index 2.
            var labelTemplate = string.Format(Resources.ProgressBarTitleDownloading, ConvertToMB(downloadInfo.BytesReceived), ConvertToMB(downloadInfo.TotalBytesToReceive), productInfo.DisplayName);

            if (timeLeft.HasValue)
            {
                // Seconds left are appended only when a remaining time is known, and the closing
                // ")..." is added in both cases.
                labelTemplate += string.Format(Resources.ProgressBarTitleSecondsLeft, timeLeft.Value.TotalSeconds);
            }

            return labelTemplate + ")...";
        }

        private string CreateInstallingInfoText(IProductInfo productInfo, float progress)
        {
            // The format arguments are progress at index 0 and display name at index 1, and the
            // license text below uses the same order.
            return string.Format(Resources.ProgressBarTitleInstalling, progress, productInfo.DisplayName);
        }

        private string CreateApplyLicenseInfoText(IProductInfo productInfo, float progress)
        {
            return string.Format(Resources.ProgressBarTitleApplyingLicense, progress, productInfo.DisplayName);
        }

        public void FireJsEvent(string eventName, IDictionary<string, object> parameters)
        {
            // The keys and values are sent as two parallel arrays. For the Dictionary that
            // RefreshView passes, both collections enumerate in the same order, so index i of one
            // pairs with index i of the other.
            var keys = NSArray.FromStrings(parameters.Keys.ToArray());
            var values = NSArray.FromObjects(parameters.Values.ToArray());
            var param = new NSObject[] { new NSString(eventName), keys, values };

            // Calls the page's "fireEvent" function with the event name, keys and values, always
            // on the main thread.
            InvokeOnMainThread(() => messageCallback?.CallWebScriptMethod("fireEvent", param));
        }

        public void SendToWebView(string message)
        {
            var parameters = new NSObject[] { new NSString(message) };
            // Calls the page's "call" function directly, so it must run on the main thread, which
            // Send arranges.
            messageCallback.CallWebScriptMethod("call", parameters);
        }

        public void Send(string message)
        {
            InvokeOnMainThread(() => SendToWebView(message));
        }
    }
}
