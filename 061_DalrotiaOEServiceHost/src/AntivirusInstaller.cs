/*
 * Prepares and tracks an antivirus setup run. PrepareInstallation writes the license key file and
 * a Setup.inf, then opens a uniquely named progress pipe. PrepareCommandLineParameters fills
 * placeholders with the Setup.inf path and the UI language, and appends that pipe name so the
 * external setup can report progress. HandleProgressPipeRequest turns each report into one overall
 * percentage and raises InstallationProgressChanged. AfterInstall or Dispose closes the pipe and
 * releases the lock on Setup.inf, so the prepare, command-line and install-complete steps must run
 * in that order on one instance.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.IO;
    using Dalrotia.OE.ServiceHost.Deploy;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Extensions;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Utility;
    using Dalrotia.OE.WinCore.Utility;

    public class AntivirusInstaller : ICustomInstaller, IDisposable
    {
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Read once at construction, so a later change to the product temp directory does not move
        /// this instance's Setup.inf.
        /// </summary>
        private readonly string tempDirectory = OeProductInfo.Instance.TempDirectory;
        private string progressPipeName;
        private NamedPipeServer progressPipeServer;
        private string setupInfFilePath;
        private ILockedIniFile lockedIniFile;
        /// <summary>
        /// Last overall percentage raised through InstallationProgressChanged; it starts at 0 and
        /// is used to drop repeated values.
        /// </summary>
        private int lastProgressSent;
        private bool disposed;

        public event EventHandler<InstallationProgressEventArgs> InstallationProgressChanged;

        public AntivirusInstaller()
        {
            // The key file is written here, and the same path is passed into Setup.inf so the
            // setup run can find the key.
            this.LicenseKeyPath = OeProductInfo.Instance.MakeFullPathInAppDataDirectory("hbedv.key");
            this.InitMessageDescriptors();
        }

        public string LicenseKeyPath { get; internal set; }

        private void InitMessageDescriptors()
        {
            // Registering the descriptor lets HandleProgressPipeRequest deserialize
            // "SVC.EXTERNAL.PROGRESS" payloads.
            MessageSerializer.RegisterMessage(ServiceRequestMessages.ExternalProgressDescriptor);
        }

        /// <summary>
        /// With a null or empty key, nothing is written and no pipe is started. Otherwise the key
        /// file comes first because Setup.inf is created with its path, and the pipe comes last so
        /// its name exists before the command line is built.
        /// </summary>
        public bool PrepareInstallation(InstallPackage packageItem)
        {
            var licenseKey = packageItem.LicenseKey;
            if (string.IsNullOrEmpty(licenseKey))
            {
                this.logger.Value.Error("Not possible to prepare installation for AntiVirus. No license key was provided.");
                return false;
            }

            this.CreateLicenseKeyFile(licenseKey);
            this.CreateAvSetupInf();
            this.CreateAndStartProgressPipeServer();

            return true;
        }

        private void CreateAndStartProgressPipeServer()
        {
            // A new GUID per preparation keeps the pipe name unique, so concurrent or repeated
            // setups do not share a pipe.
            this.progressPipeName = Guid.NewGuid().ToString();

            // Each request arriving on the pipe is handed to HandleProgressPipeRequest, and its
            // return value becomes the reply.
            this.progressPipeServer = new NamedPipeServer(
                new RequestResponseNamedPipeListenerFactory(
                    this.progressPipeName,
                    null,
                    null,
                    this.HandleProgressPipeRequest,
                    false,
                    false),
                TimeSpan.FromMilliseconds(1000));

            this.progressPipeServer.Start();
        }

        /// <summary>
        /// Returns null for a message that fails validation and an empty string otherwise, whether
        /// or not an event was raised.
        /// </summary>
        public string HandleProgressPipeRequest(string request, MessageAcl messageAcl)
        {
            var externalProgress = MessageSerializer.DeSerializeMessage("SVC.EXTERNAL.PROGRESS", request) as Message<ExternalProgressData>;
            this.logger.Value.Debug($"HandleProgressPipeRequest received: {request ?? "<null>"}");

            if (this.IsInvalidMessage(externalProgress))
            {
                return null;
            }

            // The download and install phases are each squeezed into half of 0–100. A state other
            // than those two yields null and is ignored.
            var effectiveInstallationProgress = this.GetEffectiveInstallationProgress(externalProgress.Parameters.Progress, externalProgress.Parameters.State);
            // Equal consecutive percentages raise only one event. Example: installing 60 followed
            // by installing 61 both map to 80, so the second report is dropped.
            if (this.lastProgressSent == effectiveInstallationProgress || !effectiveInstallationProgress.HasValue)
            {
                return string.Empty;
            }

            this.InstallationProgressChanged.SafeInvoke(this, new InstallationProgressEventArgs(effectiveInstallationProgress.Value));
            this.lastProgressSent = effectiveInstallationProgress.Value;

            return string.Empty;
        }

        /// <summary>
        /// A report with Progress 0 also counts as invalid, so 0% reports never reach the event.
        /// </summary>
        private bool IsInvalidMessage(Message<ExternalProgressData> externalProgress)
        {
            return
                externalProgress == null ||
                externalProgress.Parameters == null ||
                externalProgress.Parameters.Progress == 0 ||
                string.IsNullOrEmpty(externalProgress.Parameters.State);
        }

        /// <summary>
        /// Integer math with a case-insensitive state. Example: downloading 45 gives 45 / 2 = 22,
        /// and installing 45 gives 50 + 22 = 72.
        /// </summary>
        private int? GetEffectiveInstallationProgress(int progress, string state)
        {
            switch (state.ToLower())
            {
                case "downloading":
                    return progress / 2;
                case "installing":
                    return 50 + progress / 2;
            }

            return null;
        }

        /// <summary>
        /// The pipe name is set only by PrepareInstallation. Before that call, it is null and the
        /// command line ends in " /pipe=" with no name. A null package still gets the pipe
        /// argument.
        /// </summary>
        public string PrepareCommandLineParameters(InstallPackage packageItem)
        {
            return (packageItem != null ? this.ReplacePlaceholders(packageItem.CommandLineParameters) : string.Empty) + " /pipe=" + this.progressPipeName;
        }

        /// <summary>
        /// Runs whether or not the install succeeded, so the pipe and the Setup.inf lock are freed
        /// in both cases.
        /// </summary>
        public void AfterInstall(bool installSucceeded)
        {
            this.progressPipeServer?.Close();
            this.lockedIniFile?.Release();
        }

        /// <summary>
        /// Only a successful result can become NeedsRestart, when a reboot is pending. Failures
        /// pass through unchanged.
        /// </summary>
        public DeploymentResult EvaluateAfterInstallDeploymentResult(DeploymentResult result)
        {
            if (result == DeploymentResult.Success)
            {
                return AvProductInfo.IsRebootPending() ? DeploymentResult.NeedsRestart : result;
            }

            return result;
        }

        /// <summary>
        /// The Setup.inf path comes from CreateAvSetupInf, so this only gives a real path after
        /// PrepareInstallation.
        /// </summary>
        private string ReplacePlaceholders(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
            {
                return string.Empty;
            }

            return commandLine.Replace("$(SETUP_INF_FILE_PATH)", this.setupInfFilePath).
                Replace("$(TWO_LETTER_LANGUAGE)", OeProductInfo.Instance.Culture.GetShortLanguage());
        }

        /// <summary>
        /// When Setup.inf already exists in the temp directory, a new GUID-named subdirectory is
        /// used instead, which leaves the existing file untouched.
        /// </summary>
        private void CreateAvSetupInf()
        {
            var setupInfFilePath = Path.Combine(this.tempDirectory, "Setup.inf");
            if (File.Exists(setupInfFilePath))
            {
                var setupInfDirectoryInfo = Directory.CreateDirectory(Path.Combine(this.tempDirectory, Guid.NewGuid().ToString()));
                setupInfFilePath = Path.Combine(setupInfDirectoryInfo.FullName, "Setup.inf");
            }

            // The locked file stays held until AfterInstall or Dispose calls Release.
            this.lockedIniFile = new LockedIniFile(setupInfFilePath);
            var setupInfWriter = new AvSetupInfWriter(this.lockedIniFile);
            setupInfWriter.CreateSetupInfFile(this.LicenseKeyPath);

            // The stored path is taken back from the writer, not from the local variable.
            this.setupInfFilePath = setupInfWriter.SetupInfFilePath;
        }

        private void CreateLicenseKeyFile(string licenseKey)
        {
            var keyFileWriter = new AvSetupLicenseKeyWriter(this.LicenseKeyPath);
            keyFileWriter.CreateLicenseKeyFile(licenseKey);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops. Managed members are released only
        /// when called from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.progressPipeServer?.Dispose();
                this.lockedIniFile?.Release();
            }

            this.disposed = true;
        }
    }
}
