/*
 * Exposes a single StartDeployment action to the welcome page script, which starts the bundle
 * deployment. With BundleDeployment, calling it again after a failure resumes the current app
 * rather than the next one.
 */
using Foundation;
using ObjCRuntime;

namespace Dalrotia.Connect.Installer
{
    public class WelcomePageViewController : NSObject
    {
        private readonly IBundleDeployment bundleDeployment;
          
        public WelcomePageViewController(IBundleDeployment bundleDeployment)
        {
            this.bundleDeployment = bundleDeployment;
        }

        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            switch (aSelector.Name)
            {
                case "StartDeployment": return false;
                default: return true;
            }
        }

        [Export("StartDeployment")]
        public void StartDeployment()
        {
            bundleDeployment.Start();
        }
    }
}
