/*
 * Runs a downloaded executable when the message broker asks for it, and reports the outcome back.
 * A start message is deserialized and the executable is downloaded asynchronously into a fresh
 * secure directory. Its Authenticode signature is checked, and only then is it started with an
 * output path for its JSON result. The process exit handler turns the exit code and the result
 * file into a success or error response, sends it to the active session, and then deletes the
 * whole download directory. Each callback checks the disposed flag, and ScanResultFilePath carries
 * the result location from the download step to the exit step.
 */
using IDeviceInformation = Dalrotia.OE.WinCore.Interface.IDeviceInformation;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using Dalrotia.FileDownloader;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.Communicator.Interface.Speedup;
using Dalrotia.OE.ServiceHost.CertificateTools;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost.Speedup
{
    /// <summary>
    /// Gets a request via AMB to start a speedup scan. <p/>
    /// Will download the speedup executable and call it as process.
    /// </summary>
    [Export(typeof(ISpeedupTrialScan))]
    public class SpeedupTrialScan : IMessageHandler, ISpeedupTrialScan, IDisposable
    {
        /// <summary>
        /// The result file is written beside this executable, so both are removed when Cleanup
        /// deletes their common directory.
        /// </summary>
        private const string DownloadFileName = "speedup.exe";
        private const string ResultFileName = "result.json";

        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;
        private readonly ISecureDirectoryCreator secureDirectoryCreator;
        private readonly IFileDownloaderFactory fileDownloaderFactory;
        /// <summary>
        /// Imported with the NonShared policy, so MEF gives this handler its own process object,
        /// which is reused for every scan it starts.
        /// </summary>
        private readonly IProcess trialScanProcess;
        private readonly ISystemIOWrapper systemIoWrapper;
        private readonly IAuthenticodeVerifier authenticator;
        private readonly IDeviceInformation deviceInformation;
        /// <summary>
        /// Set by Dispose; the completion and exit callbacks check it so that no process is started
        /// and no response is sent after disposal.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The member name, turned into text with ToString, becomes the Code field of the error
        /// payload, for example "SignatureFailed".
        /// </summary>
        private enum ErrorStates
        {
            DownloadFailed,
            ExecutionFailed,
            SignatureFailed,
        }

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger); 

        /// <summary>
        /// The MEF entry point supplies a new verifier and the device information singleton, then
        /// delegates to the internal constructor, which takes every dependency so each one can be
        /// replaced.
        /// </summary>
        [ImportingConstructor]
        public SpeedupTrialScan(IMessageBroker messageBroker, IFileDownloaderFactory fileDownloaderFactory,
            [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]IProcess trialScanProcess, 
            ISystemIOWrapper systemIoWrapper,
            ISessionManager sessionManager,
            ISecureDirectoryCreator secureDirectoryCreator)
            :this(messageBroker, fileDownloaderFactory, trialScanProcess, systemIoWrapper, 
            new AuthenticodeVerifier(),DeviceInformation.Instance,
                sessionManager, secureDirectoryCreator)
        {
        }

        internal SpeedupTrialScan(IMessageBroker messageBroker, IFileDownloaderFactory fileDownloaderFactory, IProcess trialScanProcess, 
            ISystemIOWrapper systemIoWrapper,
            IAuthenticodeVerifier authenticator,
            IDeviceInformation deviceInformation, 
            ISessionManager sessionManager,
            ISecureDirectoryCreator secureDirectoryCreator)
        {
            this.messageBroker = messageBroker;
            this.fileDownloaderFactory = fileDownloaderFactory;
            this.trialScanProcess = trialScanProcess;
            this.systemIoWrapper = systemIoWrapper;
            this.authenticator = authenticator;
            this.deviceInformation = deviceInformation;
            this.sessionManager = sessionManager;
            this.secureDirectoryCreator = secureDirectoryCreator;
            
            // Registration happens inside the constructor, so messages can arrive as soon as the
            // object exists.
            this.RegisterMessageHandlers();
        }

        /// <summary>
        /// Set when a download succeeds and read when the process exits; there is one value per
        /// instance, so a later start overwrites it.
        /// </summary>
        internal string ScanResultFilePath { get; set; }

        private void RegisterMessageHandlers()
        {
            this.messageBroker.RegisterMessageHandler(this, "SVC.SPEEDUP.TRIAL_SCAN.START", null);
            // The serializer needs these descriptors before GetStartMessage can turn raw text into
            // a typed start message.
            MessageSerializer.RegisterMessages(SpeedupTrialScanMessages.MessageDescriptors);
        }
        /// <summary>
        /// The session argument is unused; responses go to whichever session the session manager
        /// reports as active at send time.
        /// </summary>
        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command == "SVC.SPEEDUP.TRIAL_SCAN.START")
            {
                this.HandleMessageTrialScanStart(command, message);
            }
        }

        private void HandleMessageTrialScanStart(string command, string message)
        {
            var speedupMessage = GetStartMessage(command, message);
            // A message that does not deserialize into a start payload is dropped without any
            // response.
            if (speedupMessage == null)
                return;

            DownloadScanExecutable(speedupMessage);
        }

        private Message<SpeedupTrialScanStartPayload> GetStartMessage(string command, string message)
        {
            return MessageSerializer.DeSerializeMessage(command, message) as Message<SpeedupTrialScanStartPayload>;
        }

        private void DownloadScanExecutable(Message<SpeedupTrialScanStartPayload> speedupMessage)
        {
            // Each start gets its own directory from the creator, and its full path receives both
            // the executable and, later, the result file.
            var dir = secureDirectoryCreator.Create().FullName;
            var localFilename = Path.Combine(dir, DownloadFileName);

            var fileDownloader = fileDownloaderFactory.Create(true);
            // The handler captures the request so that its Id can be used in the eventual
            // response.
            fileDownloader.DownloadFileCompleted += (sender, args) => DownloadFileCompleted(args, speedupMessage);

            // The Uri constructor throws on a null or malformed URL, so such a request fails here,
            // before any download begins.
            fileDownloader.DownloadFileAsync(new Uri(speedupMessage.Parameters.Url), localFilename);
        }

        private void DownloadFileCompleted(DownloadFileCompletedArgs e, 
            Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            if (disposed)
                return;
            
            if (e.State == CompletedState.Successfully)
            {
                OnDownloadFileSucceeded(e, requestMessage);
                return;
            }
            // Only Successfully and Failed are handled; any other completion state ends the
            // request with no response and no cleanup.
            if (e.State == CompletedState.Failed)
            {
                logger.Value.Warn("Could not start speedup trial scan. Download failed.");
                // A download failure carries the detail "0" because there is no exit code yet.
                SendErrorMessage(ErrorStates.DownloadFailed, 0, requestMessage);
            }
        }

        private void OnDownloadFileSucceeded(DownloadFileCompletedArgs e, 
            Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            // When the check fails, HandleIfFileHasNoDalrotiaSignature has already sent the
            // SignatureFailed error and removed the directory, so only logging remains here.
            var isValidFile = this.HandleIfFileHasNoDalrotiaSignature(e.FileName, requestMessage);
            if (isValidFile == false)
            {
                logger.Value.Warn("Could not start start speedup trial scan. The file {0} has no Dalrotia signature", e.FileName);
                return;
            }
            // The result path is derived from the download location: a file at C:\t\speedup.exe
            // gives C:\t\result.json.
            this.ScanResultFilePath = Path.Combine(Path.GetDirectoryName(e.FileName), ResultFileName);
            // The request parameters are passed through unchanged, followed by the output switch;
            // parameters "/scan" become /scan /output:"C:\t\result.json".
            var arguments = requestMessage.Parameters.Parameters + " /output:\"" + this.ScanResultFilePath + "\"";

            StartTrialScanProcess(e.FileName, arguments, requestMessage);
        }

        private void StartTrialScanProcess(string fileName, string arguments, Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            if (disposed)
                return;

            trialScanProcess.StartInfo = new ProcessStartInfo(fileName, arguments);

            // Exited is raised only when EnableRaisingEvents is true, and the outcome is reported
            // from that handler.
            trialScanProcess.EnableRaisingEvents = true;
            trialScanProcess.Exited += (sender, args) => this.ProcessWrapperExited(sender, requestMessage);

            logger.Value.Debug("Starting speedup trial scan. path: {0}, arguments: {1}", fileName, arguments);

            trialScanProcess.Start();
        }

        private void ProcessWrapperExited(object sender, Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            var process = sender as IProcess;
            // When the object is disposed or the sender is not an IProcess, only the directory of
            // the result file is removed and no response is sent.
            if (process == null || disposed)
            {
                Cleanup(ScanResultFilePath);
                return;
            }
            logger.Value.Debug("Speedup trial scan finished with exit code {0}", process.ExitCode);
            // Exit code 0 counts as success; any other value becomes an ExecutionFailed error
            // whose detail is the code as text, for example "3".
            if (process.ExitCode == 0)
            {
                SendSuccessMessage(requestMessage);
            }
            else
            {
                SendErrorMessage(ErrorStates.ExecutionFailed, process.ExitCode, requestMessage);
            }

            // The result file and the executable share one directory, and the second Cleanup call
            // is skipped when StartInfo is missing.
            if (process.StartInfo == null)
            {
                Cleanup(this.ScanResultFilePath);
                return;
            }

            Cleanup(this.ScanResultFilePath);
            Cleanup(process.StartInfo.FileName);
        }

        private void SendErrorMessage(ErrorStates state, int exitCode, Message<SpeedupTrialScanStartPayload> request)
        {
            // The response reuses the request Id so the requester can match it, and it is
            // dispatched without waiting for delivery.
            var message = Message.CreateResponse<SpeedupTrialScanStartErrorPayload>(request.Id, "SVC.SPEEDUP.TRIAL_SCAN.START.ERROR", GetErrorMessage(state, exitCode.ToString()));
            this.messageBroker.DispatchResponseAsync(message, this.sessionManager.GetActiveSession());
        }

        private void SendSuccessMessage(Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            var resultString = GetScanResultFromFile();
            // A missing or empty result file means no response is sent at all, even though the
            // process exited with 0.
            if (string.IsNullOrEmpty(resultString))
                return;

            // ServiceStack parses the text into a JsonObject, which is forwarded unchanged in the
            // payload.
            var result = JsonSerializer.DeserializeFromString<JsonObject>(resultString);
            var payload = new SpeedupTrialScanStartSuccessPayload
            {
                SpeedupTrial = result,
                DeviceId = deviceInformation.DeviceId,
                PartnerId = "dalrotia"
            };

            var message = Message.CreateResponse<SpeedupTrialScanStartSuccessPayload>(requestMessage.Id, "SVC.SPEEDUP.TRIAL_SCAN.START.SUCCESS", payload);
            this.messageBroker.DispatchResponseAsync(message, this.sessionManager.GetActiveSession());
        }

        private bool HandleIfFileHasNoDalrotiaSignature(string fileName, Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            // Checks the Authenticode signature of the downloaded file against the expected common
            // name; true is returned only when verification succeeds.
            var authenticationResult = authenticator.VerifySignature(fileName, KnownCommonNames.Dalrotia);
            if (authenticationResult.IsSuccessful)
                return true;

            // On failure the requester is told first, then the directory of the file is removed
            // before false is returned.
            SendErrorMessage(ErrorStates.SignatureFailed, 0, requestMessage);
            Cleanup(fileName);
            return false;
        }

        /// <summary>
        /// Deletes the whole directory of the given file, recursively and deferred, not just the
        /// file itself; empty paths and files that no longer exist are ignored.
        /// </summary>
        private void Cleanup(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return;
            if (systemIoWrapper.FileExists(filename) == false)
                return;

            var directory = Path.GetDirectoryName(filename);
            systemIoWrapper.DeferredDeleteDirectoryAsync(directory, true, null);
        }

        private string GetScanResultFromFile()
        {
            if (systemIoWrapper.FileExists(this.ScanResultFilePath) == false)
            {
                logger.Value.Warn("Speedup-Scan-Result couldn't be found. Filename: " + ScanResultFilePath);
                return string.Empty;
            }

            return systemIoWrapper.ReadAllText(this.ScanResultFilePath);
        }

        private SpeedupTrialScanStartErrorPayload GetErrorMessage(ErrorStates code, string details)
        {
            return new SpeedupTrialScanStartErrorPayload
            {
                Details = details,
                Code = code.ToString(),
                DeviceId = deviceInformation.DeviceId,
                PartnerId = "dalrotia"
            };
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the flag; the process and any running download are left untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }
    }
}
