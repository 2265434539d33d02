namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.ComponentModel.Composition;
    using System.Collections.Generic;
    using System.IO;
    using Dalrotia.OE.AvConnector.Interface;
    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    /// <summary>
    /// Handles UpdateLicense messages from backend.
    /// Can call installer for the licensed application.
    /// </summary>
    [Export(typeof(IAvLicenseUpdateHandler))]
    public class AvLicenseUpdateHandler : IAvLicenseUpdateHandler, IMessageHandler
    {
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly ICommunicator communicator;
        private readonly IDesktopApplications desktopApplications;
        private readonly IApplicationInstaller applicationInstaller;
        private readonly IAvConnector avConnector;

        private string licensePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="AvLicenseUpdateHandler"/> class.
        /// </summary>
        /// <param name="communicator">
        /// The communicator.
        /// </param>
        /// <param name="desktopApplications">
        /// The desktop applications.
        /// </param>
        /// <param name="applicationInstaller">
        /// The application installer.
        /// </param>
        /// <param name="avConnector">
        /// The AV connector.
        /// </param>
        [ImportingConstructor]
        public AvLicenseUpdateHandler(ICommunicator communicator, IDesktopApplications desktopApplications, IApplicationInstaller applicationInstaller, IAvConnector avConnector)
        {
            this.communicator = communicator;
            this.desktopApplications = desktopApplications;
            this.applicationInstaller = applicationInstaller;
            this.avConnector = avConnector;
            // Subscribed before message registration, so no install can finish unobserved.
            this.applicationInstaller.InstallationFinished += this.OnInstallationFinished;
            this.RegisterMessages();
        }

        /// <summary>
        /// Gets the full path of the license key file.
        /// </summary>
        /// <value>Returns the license path.</value>
        public string LicenseKeyPath
        {
            get
            {
                // Resolved on first use and cached; every later call returns the same path.
                return this.licensePath ?? (this.licensePath = OeProductInfo.Instance.MakeFullPathInAppDataDirectory("hbedv.key"));
            }
        }

        /// <summary>
        /// Registers messages.
        /// </summary>
        private void RegisterMessages()
        {
            MessageSerializer.RegisterMessages(LicenseUpdateMessages.MessageDescriptors);
            this.communicator.RegisterMessageHandler(this, "SVC.LICENSE.UPDATE", null);
        }

        /// <summary>
        /// Handles the update license message.
        /// </summary>
        /// <param name="command">
        /// The command.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="messageAcl">The message acl.</param>
        public void HandleMessage(string command, string message, MessageAcl messageAcl = MessageAcl.Authenticated)
        {
            var jsonObjectMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<LicenseUpdateMessage>;

            if (jsonObjectMessage == null || jsonObjectMessage.Parameters == null)
            {
                this.logger.Value.Error("Invalid License update message received.");
                return;
            }

            // The start event is sent before validation, so a rejected request still logs a start
            // and then a finish with the failure reason.
            this.TrackLicenseUpdateStarted(jsonObjectMessage.Parameters.ServiceIdentifier);

            DeploymentResult failureReason;

            if (!this.PrepareInstallation(jsonObjectMessage, out failureReason))
            {
                // Zero stands in for the exit code because no installer ran.
                this.TrackLicenseUpdateFinished(jsonObjectMessage.Parameters.ServiceIdentifier, failureReason, 0);

                //send error message to backend
                this.SendUpdateLicenseErrorResponse(jsonObjectMessage.Parameters.ServiceIdentifier, 0);
                return;
            }

            var packageItem = this.CreatePackageItem(jsonObjectMessage);
            // The outcome comes back through OnInstallationFinished; this method does not wait for
            // it.
            this.applicationInstaller.Install(packageItem);
        }
        
        /// <summary>
        /// Prepares the installation.
        /// </summary>
        /// <param name="jsonObjectMessage">
        /// The json object message.
        /// </param>
        /// <param name="failureReason">
        /// The failure reason.
        /// </param>
        /// <returns>
        /// true/false.
        /// </returns>
        private bool PrepareInstallation(Message<LicenseUpdateMessage> jsonObjectMessage, out DeploymentResult failureReason)
        {
            // The order sets the reported reason: version first, then payload, then key file, so a
            // request that fails several checks reports only the first.
            if (!this.IsAvProVersionInstalled(out failureReason))
            {
                return false;
            }

            if (!this.CheckMessagePayload(jsonObjectMessage.Parameters, out failureReason))
            {
                return false;
            }
                
            // The key file is written only after both checks pass, so a rejected request writes
            // nothing.
            if (!this.CreateKeyFile(jsonObjectMessage.Parameters.License, out failureReason))
            {
                return false;
            }
                
            return true;
        }

        /// <summary>
        /// Method to determine if the installed AV version is compatible with the license update.
        /// </summary>
        /// <param name="failureReason">
        /// The failure Reason.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool IsAvProVersionInstalled(out DeploymentResult failureReason)
        {
            try
            {
                Version version = new Version(15, 0, 9, 0);
                Version currentVersion = new Version(this.avConnector.AvServiceStatusData.Status.GeneralInfoData.AVProductVersion);
                if (currentVersion >= version)
                {
                    failureReason = DeploymentResult.Success;
                    return true;
                }
            }
            catch
            {
                this.logger.Value.Warn("AV productId can't be read");
            }

            failureReason = DeploymentResult.AvOneKitNotInstalled;
            return false;
        }

        /// <summary>
        /// Checks the message payload.
        /// </summary>
        /// <param name="licenseUpdateMessage">
        /// The message.
        /// </param>
        /// <param name="failureReason">
        /// The failure reason.
        /// </param>
        /// <returns>
        /// True/false.
        /// </returns>
        private bool CheckMessagePayload(LicenseUpdateMessage licenseUpdateMessage, out DeploymentResult failureReason)
        {
            if (this.IsParameterNullOrEmpty(licenseUpdateMessage.ServiceIdentifier))
            {
                failureReason = DeploymentResult.ServiceIdNotProvided;
                return false;
            }

            if (this.IsParameterNullOrEmpty(licenseUpdateMessage.License))
            {
                failureReason = DeploymentResult.LicenseNotProvided;
                return false;
            }

            if (this.IsParameterNullOrEmpty(licenseUpdateMessage.Executable))
            {
                failureReason = DeploymentResult.ExecutableNotProvided;
                return false;
            }

            // Checked last, after the id is known to be non-empty.
            if (!KnownServices.IsKnownService(licenseUpdateMessage.ServiceIdentifier))
            {
                failureReason = DeploymentResult.UnknownServiceId;
                return false;
            }

            failureReason = DeploymentResult.Success;
            return true;
        }

        /// <summary>
        /// Determines whether [is parameter null or empty] [the specified parameter name].
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>
        /// Returns true/false.
        /// </returns>
        private bool IsParameterNullOrEmpty(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                // The empty value goes into the log because the method receives only the value,
                // not the parameter's name.
                this.logger.Value.Error("Wrong parameter in update license {0}", parameterName);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Called when [installation finished].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="InstallationFinishedEventArgs"/> instance containing the event data.</param>
        private void OnInstallationFinished(object sender, InstallationFinishedEventArgs e)
        {
            // Runs for every install through the shared installer, including ones started by other
            // handlers of this instance.
            this.TrackLicenseUpdateFinished(e.Package.ServiceId, e.Result, e.ExitErrorCode);

            this.SendUpdateLicenseResponse(e);
        }

        /// <summary>
        /// Sends the update license response.
        /// </summary>
        /// <param name="e">The <see cref="InstallationFinishedEventArgs"/> instance containing the event data.</param>
        private void SendUpdateLicenseResponse(InstallationFinishedEventArgs e)
        {
            if (e.InstallationSucceeded)
            {
                this.SendUpdateLicenseSuccessResponse(e.Package.ServiceId);
            }
            else
            {
                this.SendUpdateLicenseErrorResponse(e.Package.ServiceId, e.ExitErrorCode);
            }
        }

        /// <summary>
        /// Creates the package item.
        /// </summary>
        /// <param name="jsonObjectMessage">The json object message.</param>
        /// <returns>The package item.</returns>
        private IPackageItem CreatePackageItem(Message<LicenseUpdateMessage> jsonObjectMessage)
        {
            var packageItem = new PackageItem
                       {
                           InstallFileName = this.GetExecutableName(jsonObjectMessage.Parameters.ServiceIdentifier, jsonObjectMessage.Parameters.Executable),
                           LicenseKey = jsonObjectMessage.Parameters.License,
                           CommandLineParameters = this.CreateCommandLineParameters(jsonObjectMessage.Parameters.Parameters),
                           ReturnCodeActions = jsonObjectMessage.Parameters.ReturnCodeActions,
                           ServiceId = jsonObjectMessage.Parameters.ServiceIdentifier,
                           CustomInstaller = new DefaultCustomInstaller(),
                           ServiceInstallerMonitor = new DefaultServiceInstallerMonitor()
                       };
            return packageItem;
        }

        /// <summary>
        /// Creates the license key file.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="failureReason">The failure reason.</param>
        /// <returns>
        /// True/false.
        /// </returns>
        private bool CreateKeyFile(string license, out DeploymentResult failureReason)
        {
            try
            {
                var licenseKeyWriter = new AvSetupLicenseKeyWriter(this.LicenseKeyPath);
                licenseKeyWriter.CreateLicenseKeyFile(license);
                failureReason = DeploymentResult.Success;
                return true;
            }
            catch
            {
                this.logger.Value.Warn("Can't create license file");
            }

            failureReason = DeploymentResult.CantCreateLicenseFile;
            return false;
        }

        /// <summary>
        /// Creates the command line parameters.
        /// </summary>
        /// <param name="commandlineParameters">The commandline parameters.</param>
        /// <returns>The command line parameter.</returns>
        private string CreateCommandLineParameters(string commandlineParameters)
        {
            if (string.IsNullOrEmpty(commandlineParameters))
            {
                return this.LicenseKeyPath;
            }
            else
            {
                return this.LicenseKeyPath + " " + commandlineParameters;
            }
        }

        /// <summary>
        /// Gets the name of the executable for a service.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="installfileName">Name of the installfile.</param>
        /// <returns>The executable.</returns>
        private string GetExecutableName(string serviceId, string installfileName)
        {
            var appInfo = this.desktopApplications.GetAppInfo(serviceId, SessionUtils.GetLoggedOnUserSid());

            // An empty name is returned when the app is unknown, has no install location, or the
            // template lacks the placeholder, so only paths inside the install location are built.
            if (null == appInfo || string.IsNullOrEmpty(appInfo.InstallLocation) || !installfileName.Contains("%%installLocation%%"))
            {
                return string.Empty;
            }
            
            installfileName = installfileName.Replace("%%installLocation%%", appInfo.InstallLocation);

            // A trailing separator is forced so that a sibling folder such as C:\App2 does not
            // match C:\App.
            var installDirectory = Path.GetFullPath(appInfo.InstallLocation)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Normalising resolves ".." segments before the prefix check, so a template that
            // climbs out of the folder is caught.
            var fullPath = Path.GetFullPath(installfileName);

            // Case-insensitive to match Windows path comparison.
            if (!fullPath.StartsWith(installDirectory, StringComparison.OrdinalIgnoreCase))
            {
                this.logger.Value.Error("Executable for license update is outside of the install location.");
                return string.Empty;
            }

            return fullPath;
        }

        /// <summary>
        /// Sends the update license error response.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="result">The result.</param>
        private void SendUpdateLicenseErrorResponse(string serviceId, int result)
        {
            try
            {
                // With no service id there is nothing to address the reply to, so nothing is sent.
                if (!string.IsNullOrEmpty(serviceId))
                {
                    this.communicator.SendMessageWithAuthentication(new Message<LicenseUpdateErrorMessage>(
                        new Message<LicenseUpdateErrorMessage>.MessageResponse("SVC.LICENSE.UPDATE.ERROR"),
                        new LicenseUpdateErrorMessage(serviceId, result.ToString("d"))));
                }
            }
            catch (BackendAuthenticationException exception)
            {
                this.logger.Value.Warn("Failed to send license update error response to backend.Reason: {0}", exception.Reason);
            }
        }

        /// <summary>
        /// Sends the update license success response.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        private void SendUpdateLicenseSuccessResponse(string serviceId)
        {
            try
            {
                this.communicator.SendMessageWithAuthentication(new Message<LicenseUpdateSuccessMessage>(
                    new Message<LicenseUpdateSuccessMessage>.MessageResponse("SVC.LICENSE.UPDATE.SUCCESS"),
                    new LicenseUpdateSuccessMessage(serviceId)));
            }
            catch (BackendAuthenticationException exception)
            {
                this.logger.Value.Warn("Failed to send license update success response to backend.Reason: {0}", exception.Reason);
            }
        }

        private void TrackLicenseUpdateStarted(string serviceId)
        {
            if (!string.IsNullOrEmpty(serviceId))
            {
                var eventProperties = new Dictionary<string, string>
                                          {
                                              { "App", serviceId }
                                          };

                EventTracker.Instance.TrackEventAsync("Launcher App License Update Start", eventProperties);
            }
        }

        private void TrackLicenseUpdateFinished(string serviceId, DeploymentResult deploymentResult, int exitErrorCode)
        {
            if (string.IsNullOrEmpty(serviceId))
            {
                return;
            }

            // The enum field's attribute decides whether the finish counts as success or failure
            // in the tracking event.
            var eventType = deploymentResult.GetAttributeOfType<MixPanelDeploymentResultAttribute>().EndActionEventType;

            var eventProperties = new Dictionary<string, string>
                                          {
                                              { "App", serviceId }, { "Type", eventType.ToString() }
                                          };

            if (eventType == MixPanelEndActionEventType.Failed)
            {
                eventProperties.Add("Error Reason", EnumUtils<DeploymentResult>.GetDescription(deploymentResult));
                
                // The exit code is added only for setup failures with a non-zero code, since other
                // failures have no installer exit code.
                if (deploymentResult == DeploymentResult.SetupFailed && exitErrorCode != 0)
                {
                    eventProperties.Add("Error Code", exitErrorCode.ToString());
                }
            }

            EventTracker.Instance.TrackEventAsync("Launcher App License Update End", eventProperties);
        }
    }
}
