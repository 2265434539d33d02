/*
 * Starts installation when the welcome page calls StartDeployment. Administrator rights are
 * requested first. If that request is cancelled or fails, the method logs and returns without
 * starting anything. After rights are granted, the bundle deployment starts, the current user is
 * updated and, when the package carries a token, the current device is updated too.
 */
using System;
using Dalrotia.Connect.Installer.Package;
using AppKit;
using Foundation;
using ObjCRuntime;

using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Deployment.Bundle;
using Dalrotia.Connect.Installer.OeBackend;
using Dalrotia.Connect.Installer.Security;

namespace Dalrotia.Connect.Installer.Controller
{
    public class WelcomePageViewController : NSObject
    {
        private readonly IBundleDeployment bundleDeployment;
        private readonly IDeviceUpdater deviceUpdater;
        private readonly IUserUpdater userUpdater;
        private readonly IAuthorizationContext authorizationContext;

        public WelcomePageViewController(IBundleDeployment bundleDeployment, IDeviceUpdater deviceUpdater, IUserUpdater userUpdater, IAuthorizationContext authorizationContext)
        {
            this.bundleDeployment = bundleDeployment;
            this.deviceUpdater = deviceUpdater;
            this.userUpdater = userUpdater;
            this.authorizationContext = authorizationContext;
        }

		[Export("isSelectorExcludedFromWebScript:")]
		public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
		{
			var selectorName = aSelector.Name;
			if (selectorName == "StartDeployment" )
			{
				return false;
			}

            return true;
        }

        /// <summary>
        /// A null or empty package token skips the device update, and any other token triggers it.
        /// </summary>
        private bool ShouldUpdateCurrentDevice() => !string.IsNullOrEmpty(PackageInfo.Current.Token);

        [Export("StartDeployment")]
        public async void StartDeployment()
        {
            Logger.Instance.Info("UI click install");

            try
            {
                authorizationContext.RequestElevatedRights();
            }
            catch (InstallationException e) when (e.InstallationError == InstallationError.AuthorizationCanceled)
            {
                Logger.Instance.Info("User canceled authorization.");
                return; // User clicked 'cancel' button in authorization dialog.
            }
            catch (InstallationException e)
            {
                Logger.Instance.Error("Request elevated rights failed. Error: " + e.Message);
                return;
            }

            // Deployment starts only after rights were granted without an exception.
            bundleDeployment.Start();

            await userUpdater.UpdateCurrentUserAsync();

            if (ShouldUpdateCurrentDevice())
            {
                await deviceUpdater.UpdateCurrentDeviceAsync();
            }
        }
    }
}
