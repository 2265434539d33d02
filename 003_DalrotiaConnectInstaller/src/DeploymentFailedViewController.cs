/*
 * Exposes a failed deployment's error to a WebKit page script. Only GetDeploymentErrorMessage and
 * CloseWindow are callable from the page. The message is the last error's text, translated through
 * Resources when it matches a known key.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Dalrotia.Connect.Installer
{
    public class DeploymentFailedViewController : NSObject
    {
        private readonly IAppDeployment appDeployment;

        public DeploymentFailedViewController(IAppDeployment appDeployment)
        {
            this.appDeployment = appDeployment;
        }

        /// <summary>
        /// WebKit calls this for each selector; returning false exposes it to scripts, and true
        /// hides it.
        /// </summary>
        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            switch (aSelector.Name)
            {
                case "GetDeploymentErrorMessage": return false;
                case "CloseWindow": return false;
                default: return true;
            }
        }

        [Export("GetDeploymentErrorMessage")]
        public string GetDeploymentErrorMessage()
        {
            var errorMessage = appDeployment?.LastDeploymentError?.Message;
            if (errorMessage == null)
            {
                return null;
            }

            // A key such as DownloadFailedErrorText resolves to its localized text, and an
            // installer message with no matching resource is returned unchanged; the result is
            // null when there is no deployment or no error.
            return Resources.ResourceManager.GetString(errorMessage) ?? errorMessage;
        }

        [Export("CloseWindow")]
        public void CloseWindow()
        {
            NSApplication.SharedApplication.MainWindow.Close();
        }
    }
}
