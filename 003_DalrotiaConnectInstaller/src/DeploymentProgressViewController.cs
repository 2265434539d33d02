/*
 * Bridges bundle deployment progress to the installer's web page. The constructor listens to the
 * bundle's events and handles only states for which IsProgress is true. For those it builds a
 * label and takes the bundle-wide TotalProgress on the main thread, then pushes both to the page
 * as a deploymentStateChange event. The page must first pass a callback object through
 * RegisterMessageCallback, and fireEvent calls are dropped until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dalrotia.FileDownloader;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace Dalrotia.Connect.Installer
{
    public class DeploymentProgressViewController : NSObject
    {
        private readonly BundleDeployment bundleDeployment;

        /// <summary>
        /// Script object supplied by the page; it receives the fireEvent and call invocations.
        /// </summary>
        private WebScriptObject messageCallback;

        public DeploymentProgressViewController(BundleDeployment bundleDeployment)
        {
            this.bundleDeployment = bundleDeployment;
            this.bundleDeployment.DeploymentStateChanged += (sender, e) =>
                                                            {
                                                                if (e.AppDeploymentState.IsProgress())
                                                                {
                                                                    // Bundle events arrive on whatever thread raised
                                                                    // them, so view updates are marshalled to the main
                                                                    // thread.
                                                                    InvokeOnMainThread(() => RefreshView(e));
                                                                }
                                                            };
        }

        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            switch (aSelector.Name)
            {
                // The trailing colon marks a selector that takes one argument from the script.
                case "RegisterMessageCallback:": return false;
                case "GetBundleName": return false;
                case "GetAppsAsJson": return false;
                default: return true;
            }
        }

        [Export("RegisterMessageCallback:")]
        public void RegisterMessageCallback(NSObject callback)
        {
            messageCallback = (WebScriptObject) callback;
        }

        [Export("GetBundleName")]
        public string GetBundleName()
        {
            return bundleDeployment.Bundle.Name;
        }

        /// <summary>
        /// Builds the JSON by hand; each value is escaped as JSON string content.
        /// Empty product list yields "[]".
        /// </summary>
        [Export("GetAppsAsJson")]
        public string GetAppsAsJson()
        {
            var products = bundleDeployment.Bundle.Products;
            var json = new StringBuilder();
            json.Append('[');
            for (var i = 0; i < products.Count; i++)
            {
                // Doubled braces are literal braces in string.Format. A product named Foo "X"
                // gives an object whose Name is "Foo \"X\"", with Icon taken from IconGrey and
                // MarketingText from Marketingtext.
                json.Append(string.Format
                            ("{{\"Icon\": \"{0}\", \"MarketingText\":\"{1}\", \"Name\":\"{2}\"}}",
                             EscapeJson(products[i].IconGrey),
                             EscapeJson(products[i].Marketingtext),
                             EscapeJson(products[i].DisplayName)));

                // Adds a comma between objects but none after the last one, so one product gives
                // "[{...}]".
                if (i < products.Count - 1)
                {
                    json.Append(',');
                }
            }
            json.Append(']');
            return json.ToString();
        }

        private static string EscapeJson(object value)
        {
            // Convert.ToString turns a null value into an empty string, so a missing field becomes
            // "".
            var text = Convert.ToString(value);
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ' || c == '\u2028' || c == '\u2029')
                        {
                            sb.Append(string.Format("\\u{0:x4}", (int) c));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        private void RefreshView(AppDeploymentProgressEventArgs appDeploymentProgressEventArgs)
        {
            Console.WriteLine(appDeploymentProgressEventArgs.AppDeploymentState + " " + appDeploymentProgressEventArgs.TotalProgress);
            float progress = appDeploymentProgressEventArgs.Progress;
            string downloadInfo = string.Empty;

            // Downloading events carry the downloader's args for byte counts and time, Installing
            // uses the stage progress, and every other state gets an empty label.
            if (appDeploymentProgressEventArgs.AppDeploymentState == AppDeploymentState.Downloading)
            {
                var downloadingRelatedDaata = appDeploymentProgressEventArgs as AppDeploymentProgressEventArgs<DownloadFileProgressChangedArgs>;
                if (downloadingRelatedDaata != null)
                {
                    downloadInfo = CreateDownloadInfoText(downloadingRelatedDaata.ExtraInfo, downloadingRelatedDaata.ProductInfo);
                }
            }
            else if (appDeploymentProgressEventArgs.AppDeploymentState == AppDeploymentState.Installing)
            {
                downloadInfo = CreateInstallingInfoText(appDeploymentProgressEventArgs.ProductInfo, appDeploymentProgressEventArgs.Progress);
            }

            // The page receives the bundle-wide TotalProgress, not the current app's stage
            // progress.
            FireJsEvent("deploymentStateChange",
                        new Dictionary<string, object>()
                        {
                            {"label", downloadInfo},
                            {"progress", appDeploymentProgressEventArgs.TotalProgress}
                        });
        }

        private double ConvertToMB(double bytes)
        {
            // Binary megabytes: 5,242,880 bytes gives 5.
            return bytes/1024/1024;
        }

        private string CreateDownloadInfoText(DownloadFileProgressChangedArgs downloadInfo, IAppInfo productInfo)
        {
            var remainingTime = downloadInfo?.RemainingTime;
            // Received megabytes, total megabytes and the display name fill the format's first
            // three placeholders. A seconds-left part is appended only when RemainingTime is
            // known, and ")..." is always appended last.
            string text = string.Format(Resources.ProgressBarTitleDownloading,
                                        ConvertToMB(downloadInfo.BytesReceived),
                                        ConvertToMB(downloadInfo.TotalBytesToReceive),
                                        productInfo.DisplayName);
            if (remainingTime.HasValue)
            {
                string secondsPart = string.Format(Resources.ProgressBarTitleSecondsLeft, remainingTime.Value.TotalSeconds);
                text += secondsPart;
            }
            text += ")...";

            return text;
        }

        private string CreateInstallingInfoText(IAppInfo productInfo, float progress)
        {
            string text = string.Format(Resources.ProgressBarTitleInstalling,
                                        progress,
                                        productInfo.DisplayName);

            return text;
        }

        public void FireJsEvent(string eventName, IDictionary<string, object> parameters)
        {
            // Keys and values are passed as two parallel arrays; a Dictionary enumerates Keys and
            // Values in matching order, so index i pairs up.
            var parameterKeys = NSArray.FromStrings(parameters.Keys.ToArray());
            var parameterValues = NSArray.FromObjects(parameters.Values.ToArray());

            var param = new NSObject[]
                        {
                            new NSString(eventName),
                            parameterKeys,
                            parameterValues
                        };

            // The script call runs on the main thread and is skipped while no callback is
            // registered.
            InvokeOnMainThread(() =>
                               {
                                   if (messageCallback == null) return;
                                   messageCallback.CallWebScriptMethod("fireEvent", param);
                               });
        }

        public void SendToWebView(string message)
        {
            var param = new NSObject[] {new NSString(message)};
            messageCallback.CallWebScriptMethod("call", param);
        }

        public void Send(string message)
        {
            // Send marshals SendToWebView onto the main thread before calling the page's "call"
            // method.
            InvokeOnMainThread(() => SendToWebView(message));
        }
    }
}
