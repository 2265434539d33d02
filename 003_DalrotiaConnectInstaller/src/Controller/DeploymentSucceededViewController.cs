/*
 * Backs the success page, which can open an installed product, close the window, ask whether a
 * kernel extension is loaded and fetch a JSON list of products with their titles. An open request
 * arrives as a prototype name, is parsed case-insensitively into AppPrototype and goes to
 * OpenActionHandler. A name that does not parse is logged and then dropped. Product titles depend
 * on the deployment state that bundleDeployment holds for each product.
 */
using System.Diagnostics;
using System.Text;
using AppKit;
using Foundation;
using ObjCRuntime;

using Dalrotia.Connect.Installer.Deployment;
using Dalrotia.Connect.Installer.Deployment.Bundle;
using Dalrotia.Connect.Installer.Extensions;

namespace Dalrotia.Connect.Installer.Controller
{
    public class DeploymentSucceededViewController : NSObject
    {
        private readonly OpenActionHandler openActionHandler;
        private readonly IBundleDeployment bundleDeployment;

        public DeploymentSucceededViewController(OpenActionHandler openActionHandler, IBundleDeployment bundleDeployment)
        {
            this.bundleDeployment = bundleDeployment;
            this.openActionHandler = openActionHandler;
        }

		[Export("isSelectorExcludedFromWebScript:")]
		public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
		{
			var selectorName = aSelector.Name;
			if (selectorName == "ExecuteOpenAction:" ||
				selectorName == "CloseWindow" ||
				selectorName == "IsAntivirusKextInstalled" ||
				selectorName == "GetInstalledAppsAsJson")
			{
				return false;
			}

			return true;
		}

        [Export("ExecuteOpenAction:")]
        public void ExecuteOpenAction(NSString appPrototypeString)
		{
            Logger.Instance.Info("UI click open " + (string)appPrototypeString);
            // Enum.TryParse also accepts numeric strings, so a number passes even if it names no
            // defined member.
            if (System.Enum.TryParse((string)appPrototypeString, true, out AppPrototype prototype))
            {
                openActionHandler.Handle(prototype);
            }
		}
		
        [Export("CloseWindow")]
        public void CloseWindow()
        {
            NSApplication.SharedApplication.MainWindow.Close();
        }

        [Export("IsAntivirusKextInstalled")]
        public bool IsAntivirusKextInstalled()
        {
            var osVersion = OsInfo.OsVersion;
            if (osVersion.Major < 10 || ( osVersion.Major == 10 && osVersion.Minor < 13)) // we only deploy the antivirus 2.x kext from 10.13.0 onwards.
                return true;

            var process = new Process
            {
                StartInfo =
                {
                    FileName = "/usr/sbin/kextstat",
                    Arguments = "-b com.dalrotia.kext.FileAccessControl -l",
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            process.Start();
            // Standard output is read to the end before WaitForExit, so a full pipe buffer cannot
            // stall the child process while it waits to be read.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // A failing kextstat run counts as not installed.
            if (process.ExitCode != 0)
            {
                return false;
            }

            // Returns true only when the listing contains the bundle identifier, and empty output
            // gives false.
            return output.Contains("com.dalrotia.kext.FileAccessControl");
        }

        [Export("GetInstalledAppsAsJson")]
        public string GetInstalledAppsAsJson()
        {
            var appInfo = bundleDeployment.Bundle.Products;

            StringBuilder jsonBuilder = new StringBuilder();
            jsonBuilder.Append('[');

            for (var i = 0; i < appInfo.Count; i++)
            {
                var productInfo = appInfo[i];
                // A free product whose deployment was skipped is titled with GenericDisplayName.
                // Any other product, including one with no deployment, where the null-conditional
                // comparison is false, uses DisplayName.
                var title = bundleDeployment.GetDeployment(productInfo.Prototype)?.CurrentState == ProductDeploymentState.Skipped && productInfo.LicenseType == LicenseType.Free ? productInfo.GenericDisplayName : productInfo.DisplayName;
                // The prototype is written as its enum name without escaping, while the title is
                // escaped.
                jsonBuilder.Append($"{{\"Title\": \"{title.EscapeJson()}\", \"AppPrototype\":\"{productInfo.Prototype}\"}}");

                if (i < appInfo.Count - 1)
                {
                    jsonBuilder.Append(',');
                }
            }
            jsonBuilder.Append(']');

            return jsonBuilder.ToString();
        }

        private bool ShouldUserActivateLicenseManually(AppPrototype appPrototype)
        {
            // Returns true only for a paid product that has a deployment and has not reached
            // LicenseApplied.
            var productDeployment = bundleDeployment.GetDeployment(appPrototype);
            if (productDeployment != null
                && productDeployment.ProductInfo.LicenseType == LicenseType.Paid
                && productDeployment.CurrentState != ProductDeploymentState.LicenseApplied)
            {
                return true;
            }

            return false;
        }
    }
}
