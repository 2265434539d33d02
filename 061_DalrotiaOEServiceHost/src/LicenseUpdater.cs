/*
 * Carries out one license update task. The status is set to Running, and a helper created for the
 * message checks the payload. The helper then verifies the installed application found for the
 * message's service identifier and the session user, and prepares. Next an installer package is
 * built and handed to a freshly created ApplicationInstaller. Each step returns a
 * DeploymentResult, and any value other than Success stops the run through HandleError.
 * LicenseUpdateFinished is raised either from HandleError or from the installer's completion
 * handler, and start and end analytics events bracket the run.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class LicenseUpdater
    {
        #region fields

        private readonly IDesktopApplications desktopApplications;
        private readonly IApplicationInstallerFactory applicationInstallerFactory;
        private readonly ICustomLicenseUpdateHelperFactory customLicenseUpdateHelperFactory;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        #endregion

        #region constructor
        /// <summary>
        /// LicenseUpdateTask has a private setter and is assigned only here.
        /// </summary>
        public LicenseUpdater(IDesktopApplications desktopApplications, IApplicationInstallerFactory applicationInstallerFactory, ICustomLicenseUpdateHelperFactory customLicenseUpdateHelperFactory, LicenseUpdateTask licenseUpdateTask)
        {
            this.desktopApplications = desktopApplications;
            this.applicationInstallerFactory = applicationInstallerFactory;
            this.customLicenseUpdateHelperFactory = customLicenseUpdateHelperFactory;
            LicenseUpdateTask = licenseUpdateTask;
        }
        #endregion

        #region events
        public event EventHandler<LicenseUpdateFinishedEventArgs> LicenseUpdateFinished;
        #endregion

        #region properties
        public LicenseUpdateTask LicenseUpdateTask { get; private set; }
        #endregion

        #region methods
        public void StartLicenseUpdate()
        {
            // This is the only status change made by this class; subscribers receive the task in
            // LicenseUpdateFinished's args.
            LicenseUpdateTask.Status = LicenseUpdateState.Running;

            TrackLicenseUpdateStarted();

            var customLicenseUpdateHelper = customLicenseUpdateHelperFactory.Create(LicenseUpdateTask.LicenseUpdateMessage);
            // The payload is checked before any lookup, so a malformed message fails without
            // reading installed-application data; only this step's failure is logged here.
            var result = customLicenseUpdateHelper.CheckMessagePayload();
            if (result != DeploymentResult.Success)
            {
                logger.Value.Error(string.Format("Invalid License update message received. {0}", result));
                HandleError(result);
                return;
            }

            // Looked up per user through the session SID; the same appInfo is used for
            // verification and for resolving the install-location placeholder in the executable
            // path.
            var appInfo = desktopApplications.GetAppInfo(LicenseUpdateTask.LicenseUpdateMessage.ServiceIdentifier, LicenseUpdateTask.Session.UserSid);
            result = customLicenseUpdateHelper.Verify(appInfo);
            if (result != DeploymentResult.Success)
            {
                HandleError(result);
                return;
            }

            result = customLicenseUpdateHelper.Prepare();
            if (result != DeploymentResult.Success)
            {
                HandleError(result);
                return;
            }

            // Subscribing before Install matters because Install can finish synchronously, for
            // example when the installer file is missing, and raise InstallationFinished before it
            // returns.
            var installer = applicationInstallerFactory.Create();
            installer.InstallationFinished += OnInstallationFinished;

            installer.Install(CreateInstallerPackage(customLicenseUpdateHelper.CreateCommandLine(), appInfo));
        }

        /// <summary>
        /// Early failures carry exit code 0 because no installer ran; the analytics end event gets
        /// the specific DeploymentResult, while subscribers see only Failed.
        /// </summary>
        private void HandleError(DeploymentResult deploymentResult)
        {
            TrackLicenseUpdateFinished(deploymentResult);

            LicenseUpdateFinished.SafeInvoke(this, new LicenseUpdateFinishedEventArgs(LicenseUpdateResult.Failed, LicenseUpdateTask.LicenseUpdateMessage.ServiceIdentifier, LicenseUpdateTask, 0));
        }

        private void OnInstallationFinished(object sender, InstallationFinishedEventArgs e)
        {
            // InstallationSucceeded is true for both Success and NeedsRestart, as decided by
            // ApplicationInstaller; only failures pass the installer's exit code on.
            TrackLicenseUpdateFinished(e.Result, e.ExitErrorCode);

            if (e.InstallationSucceeded)
            {
                LicenseUpdateFinished.SafeInvoke(this, new LicenseUpdateFinishedEventArgs(LicenseUpdateResult.Success, LicenseUpdateTask.LicenseUpdateMessage.ServiceIdentifier, LicenseUpdateTask, 0));
            } 
            else
            {
                LicenseUpdateFinished.SafeInvoke(this, new LicenseUpdateFinishedEventArgs(LicenseUpdateResult.Failed, LicenseUpdateTask.LicenseUpdateMessage.ServiceIdentifier, LicenseUpdateTask, e.ExitErrorCode));
            }
        }

        private InstallPackage CreateInstallerPackage(string commandLineParameter, AppInfo appInfo)
        {
            // ProcessStartBehavior and IsPrerequisite are left at their defaults, and a default
            // custom installer and monitor are created for each package.
            return new InstallPackage
            {
                InstallerPath = GetExecutableName(LicenseUpdateTask.LicenseUpdateMessage.Executable, appInfo),
                LicenseKey = LicenseUpdateTask.LicenseUpdateMessage.License,
                CommandLineParameters = commandLineParameter,
                ReturnCodeActions = LicenseUpdateTask.LicenseUpdateMessage.ReturnCodeActions,
                ServiceIdentifier = LicenseUpdateTask.LicenseUpdateMessage.ServiceIdentifier,
                CustomInstaller = new DefaultCustomInstaller(),
                ServiceInstallerMonitor = new DefaultServiceInstallerMonitor()
            };
        }

        private string GetExecutableName(string installfileName, AppInfo appInfo)
        {
            // Only executables written relative to the %%installLocation%% placeholder resolve.
            // With no app info, no install location or no placeholder, the path is empty, which
            // ApplicationInstaller reports as SetupNotExists. The placeholder match is
            // case-sensitive.
            if (appInfo == null || string.IsNullOrEmpty(appInfo.InstallLocation) || !installfileName.Contains("%%installLocation%%"))
            {
                return string.Empty;
            }
            installfileName = installfileName.Replace("%%installLocation%%", appInfo.InstallLocation);
            // GetFullPath normalises the substituted path: "%%installLocation%%\bin\..\lic.exe"
            // with install location "C:\App" becomes "C:\App\lic.exe".
            return System.IO.Path.GetFullPath(installfileName);
        }

        private void TrackLicenseUpdateStarted()
        {
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App License Update Start", new Dictionary<string, object>
            {
                { "App", LicenseUpdateTask.LicenseUpdateMessage.ServiceIdentifier}
            });
        }

        private void TrackLicenseUpdateFinished(DeploymentResult deploymentResult,  int exitErrorCode = 0)
        {
            // The end event type comes from the MixPanelDeploymentResult attribute on the
            // DeploymentResult member, so each result value reported here needs that attribute.
            var endActionEventType = deploymentResult.GetAttributeOfType<MixPanelDeploymentResultAttribute>().EndActionEventType;
            var eventData = new Dictionary<string, object>
            {
                { "App", LicenseUpdateTask.LicenseUpdateMessage.ServiceIdentifier}, 
                { "Type", endActionEventType.ToString() }
            };

            if (endActionEventType == MixPanelEndActionEventType.Error)
            {
                eventData.Add("Error Reason", EnumUtils<DeploymentResult>.GetDescription(deploymentResult));

                // The installer exit code is reported only for SetupFailed, the result
                // ApplicationInstaller gives to unmapped nonzero codes; HandleError always passes
                // 0, so early failures never add it.
                if (deploymentResult == DeploymentResult.SetupFailed && exitErrorCode != 0)
                {
                    eventData.Add("Error Code", exitErrorCode.ToString());
                }
            }
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App License Update End", eventData);
        }
        #endregion
    }
}
