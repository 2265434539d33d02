/*
 * Exposes two script-callable methods to the web page of the failed-deployment screen. One returns
 * the last deployment error as localized text and the other closes the main window.
 */
using AppKit;
using Dalrotia.Connect.Installer.Deployment;
using Foundation;
using ObjCRuntime;

namespace Dalrotia.Connect.Installer.Controller
{
    public class DeploymentFailedViewController : NSObject
    {
        private readonly IProductDeployment productDeployment;

        public DeploymentFailedViewController(IProductDeployment productDeployment)
        {
            this.productDeployment = productDeployment;
        }
		
		/// <summary>
		/// WebKit asks this for each selector before letting page script call it, and a false
		/// result exposes the selector, so only the two names listed can be reached from
		/// JavaScript.
		/// </summary>
		[Export("isSelectorExcludedFromWebScript:")]
		public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
		{
			var selectorName = aSelector.Name;
			if (selectorName == "GetDeploymentErrorMessage" ||
				selectorName == "CloseWindow")
			{
				return false;
			}

			return true;
		}

        [Export("GetDeploymentErrorMessage")]
        public string GetDeploymentErrorMessage()
        {
            var message = productDeployment?.LastDeploymentError?.Message;
            // The error message is used as a resource key, and if no resource of that name exists
            // the raw message is returned unchanged.
            return message == null ? null : Resources.ResourceManager.GetString(message) ?? message;
        }
						
		[Export("CloseWindow")]
		public void CloseWindow()
		{
            NSApplication.SharedApplication.MainWindow.Close();
		}
    }
}
