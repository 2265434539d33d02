/*
 * Runs a speedup trial scan on request from the message broker. A START message with a URL and
 * scan arguments triggers an asynchronous download to a temp executable, a signature check, and a
 * launch with an /output argument naming a temp JSON file. A SUCCESS or ERROR response follows,
 * built from the exit code and that JSON. Each stage continues from the previous stage's
 * completion callback and carries the original request, so every response reuses its id.
 * ScanResultFilename is the state shared between launch and exit handling.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Dalrotia.FileDownloader;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.SpeedupConnector.CertificateTools;
using Dalrotia.OE.SpeedupConnector.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;
using DeviceInformation = Dalrotia.OE.WinCore.DeviceInformation;
using Message = Dalrotia.OE.WinCore.Interface.Message;

namespace Dalrotia.OE.SpeedupConnector
{
    [Export(typeof (ISpeedupTrialScan))]
    public class SpeedupTrialScan : IMessageHandler, ISpeedupTrialScan
    {
        /// <summary>
        /// Sent as the Code of error responses via ToString, so renaming a member changes the value
        /// clients receive.
        /// </summary>
        private enum ErrorStates
        {
            DownloadFailed,
            ExecutionFailed,
            SignatureFailed
        }

        /// <summary>
        /// Base name used for both the downloaded executable and the result file in the temp
        /// directory.
        /// </summary>
        internal const string DownloadFileName = "speedup";

        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;
        private readonly IOeProductInfo oeProductInfo;
        private readonly IFileDownloaderFactory fileDownloaderFactory;
        private readonly IProcess trialScanProcess;
        private readonly ISystemIOWrapper systemIoWrapper;
        private readonly IAuthenticodeVerifier authenticator;
        private readonly IDeviceInformation deviceInformation;

        /// <summary>
        /// Created on first use through LoggerFacade.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// MEF entry point; passes a new AuthenticodeVerifier and the shared DeviceInformation
        /// instance to the internal constructor, where both can be replaced.
        /// </summary>
        [ImportingConstructor]
        public SpeedupTrialScan(
            IMessageBroker messageBroker,
            IOeProductInfo oeProductInfo,
            IFileDownloaderFactory fileDownloaderFactory,
            IProcess trialScanProcess,
            ISystemIOWrapper systemIoWrapper,
            ISessionManager sessionManager
            )
            : this(
                messageBroker,
                oeProductInfo,
                fileDownloaderFactory,
                trialScanProcess,
                systemIoWrapper,
                new AuthenticodeVerifier(),
                DeviceInformation.Instance,
                sessionManager
                )
        {
        }

        internal SpeedupTrialScan(
            IMessageBroker messageBroker,
            IOeProductInfo oeProductInfo,
            IFileDownloaderFactory fileDownloaderFactory,
            IProcess trialScanProcess,
            ISystemIOWrapper systemIoWrapper,
            IAuthenticodeVerifier authenticator,
            IDeviceInformation deviceInformation,
            ISessionManager sessionManager
            )
        {
            this.messageBroker = messageBroker;
            this.oeProductInfo = oeProductInfo;
            this.fileDownloaderFactory = fileDownloaderFactory;
            this.trialScanProcess = trialScanProcess;
            this.systemIoWrapper = systemIoWrapper;
            this.authenticator = authenticator;
            this.deviceInformation = deviceInformation;
            this.sessionManager = sessionManager;

            // Registering in the constructor means the instance receives START commands as soon as
            // it exists.
            RegisterMessageHandlers();
        }

        /// <summary>
        /// Set just before each launch and read in the exit handler; a later start overwrites it.
        /// </summary>
        internal String ScanResultFilename { get; set; }

        private void RegisterMessageHandlers()
        {
            messageBroker.RegisterMessageHandler(this, "SVC.SPEEDUP.TRIAL_SCAN.START");
            // Registers the payload types so MessageSerializer can turn a START message into a
            // typed Message<SpeedupTrialScanStartPayload>.
            MessageSerializer.RegisterMessages(SpeedupTrialScanMessages.MessageDescriptors);
        }

        /// <summary>
        /// Only the START command is acted on; session and ACL are not consulted.
        /// </summary>
        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command == "SVC.SPEEDUP.TRIAL_SCAN.START")
            {
                HandleMessageTrialScanStart(command, message);
            }
        }

        private void HandleMessageTrialScanStart(string command, string message)
        {
            var startMessage = GetStartMessage(command, message);
            if (startMessage == null)
            {
                return;
            }

            DownloadScanExecutable(startMessage);
        }

        /// <summary>
        /// Returns null when the deserialized message does not carry a START payload, and the
        /// request is then dropped without any response.
        /// </summary>
        private Message<SpeedupTrialScanStartPayload> GetStartMessage(string command, string message)
        {
            var deserializedMessage = MessageSerializer.DeSerializeMessage(command, message);
            return deserializedMessage as Message<SpeedupTrialScanStartPayload>;
        }

        private void DownloadScanExecutable(Message<SpeedupTrialScanStartPayload> speedupMessage)
        {
            // The executable always goes to the same temp path, the temp base for DownloadFileName
            // with .exe appended.
            var destinationFilenameBase = oeProductInfo.MakeFullPathInTempDirectory(DownloadFileName);
            var destinationFilename = destinationFilenameBase + ".exe";

            var fileDownloader = fileDownloaderFactory.Create(true);
            // The handler is attached before the download starts, and it closes over the request
            // so later responses can reference its id.
            fileDownloader.DownloadFileCompleted +=
                (sender, args) => DownloadFileCompleted(args, speedupMessage);
            fileDownloader.DownloadFileAsync(
                new Uri(speedupMessage.Parameters.Url),
                destinationFilename);
        }

        /// <summary>
        /// Only Succeeded and Failed are handled; any other completion state ends the flow without
        /// a response.
        /// </summary>
        private void DownloadFileCompleted(DownloadFileCompletedArgs e, Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            if (e.State == CompletedState.Succeeded)
            {
                OnDownloadFileSucceeded(e, requestMessage);
            }

            if (e.State == CompletedState.Failed)
            {
                logger.Value.Warn("Could not start speedup trial scan. Download failed.");
                // Download and signature failures report Details of "0", since no process ran.
                SendErrorMessage(ErrorStates.DownloadFailed, 0, requestMessage);
            }
        }

        private void OnDownloadFileSucceeded(DownloadFileCompletedArgs e, Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            if (!HandleIfFileHasNoDalrotiaSignature(e.FileName, requestMessage))
            {
                logger.Value.Warn("Could not start start speedup trial scan. The file {0} has no Dalrotia signature", e.FileName);
                return;
            }

            // Example: with suffix 42 the result path is the temp base followed by 42.json. With
            // scan parameters /quick, the arguments then become /quick /output:"<that path>".
            ScanResultFilename = GenerateRandomFilenameInTmp();
            var fixedArguments = String.Format("{0} /output:\"{1}\"", requestMessage.Parameters.Parameters,
                ScanResultFilename);

            StartTrialScanProcess(e.FileName, fixedArguments, requestMessage);
        }

        private void StartTrialScanProcess(string fileName, string arguments, Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            // EnableRaisingEvents must be set before Start for Exited to fire, and Exited drives
            // the response and cleanup.
            trialScanProcess.StartInfo = new ProcessStartInfo(fileName, arguments);
            trialScanProcess.EnableRaisingEvents = true;
            trialScanProcess.Exited += (sender, args) => ProcessWrapperExited(sender, args, requestMessage);
            logger.Value.Debug("Starting speedup trial scan. path: {0}, arguments: {1}", fileName, arguments);
            trialScanProcess.Start();
        }

        /// <summary>
        /// Without a usable sender, only the result file is removed and no response is sent.
        /// Otherwise the response goes out first, while the result file still exists, and only then
        /// are the result file and the executable named in StartInfo deleted.
        /// </summary>
        private void ProcessWrapperExited(object sender, EventArgs e, Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            //this should not happen, but we need it "just in case"
            var processWrapper = sender as IProcess;
            if (processWrapper == null)
            {
                DeleteFile(ScanResultFilename);
                return;
            }

            logger.Value.Debug("Speedup trial scan finished with exit code {0}", processWrapper.ExitCode);

            if (processWrapper.ExitCode == 0)
            {
                SendSuccessMessage(requestMessage);
            }
            else
            {
                SendErrorMessage(ErrorStates.ExecutionFailed, processWrapper.ExitCode, requestMessage);
            }

            if (processWrapper.StartInfo == null)
            {
                DeleteFile(ScanResultFilename);
                return;
            }

            DeleteFile(ScanResultFilename);
            DeleteFile(processWrapper.StartInfo.FileName);
        }

        private void SendErrorMessage(ErrorStates state, int exitCode, Message<SpeedupTrialScanStartPayload> request)
        {
            // Details carries the exit code as text and Code carries the ErrorStates name. The
            // response reuses the request id and goes to the currently active session.
            var errorMessage =
                Message.CreateResponse<SpeedupTrialScanStartErrorPayload>(request.Id, "SVC.SPEEDUP.TRIAL_SCAN.START.ERROR", GetErrorMessage(state, exitCode.ToString()));
            messageBroker.DispatchResponseAsync(errorMessage, sessionManager.GetActiveSession());
        }

        private void SendSuccessMessage(Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            // A missing or empty result file ends here, so a zero exit code without output
            // produces no response at all.
            var scanResult = GetScanResultFromFile();
            if (String.IsNullOrEmpty(scanResult))
            {
                return;
            }
            
            // The scan's JSON output is passed on as a JsonObject inside the payload, not mapped
            // to typed fields.
            var speedupTrialScanResult = JsonSerializer.DeserializeFromString<JsonObject>(scanResult);
            var payload = new SpeedupTrialScanStartSuccessPayload()
                          {
                              SpeedupTrial = speedupTrialScanResult,
                              DeviceId = deviceInformation.DeviceId,
                              PartnerId = "dalrotia"
                          };

            var successMessage =
                Message.CreateResponse<SpeedupTrialScanStartSuccessPayload>(requestMessage.Id, "SVC.SPEEDUP.TRIAL_SCAN.START.SUCCESS", payload);
            messageBroker.DispatchResponseAsync(successMessage, sessionManager.GetActiveSession());
        }

        /// <summary>
        /// Returns true when the verifier accepts the file. On rejection it sends the
        /// SignatureFailed error and deletes the download itself, so the caller only has to stop.
        /// </summary>
        private bool HandleIfFileHasNoDalrotiaSignature(string fileName, Message<SpeedupTrialScanStartPayload> requestMessage)
        {
            var authResult = authenticator.VerifyDalrotiaSignature(fileName);
            if (authResult.IsSuccessful)
            {
               return true;
            }
            
            //failed
            SendErrorMessage(ErrorStates.SignatureFailed, 0, requestMessage);
            DeleteFile(fileName);
            return false;
        }

        /// <summary>
        /// Skips null, empty or missing paths, and logs deletion errors rather than throwing them,
        /// so cleanup never interrupts response handling.
        /// </summary>
        private void DeleteFile(string filename)
        {
            if (String.IsNullOrEmpty(filename) || !systemIoWrapper.FileExists(filename))
            {
                return;
            }

            try
            {
                systemIoWrapper.DeleteFile(filename);
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Speedup trial scan: Cleaning up the file '{0}' failed.", filename);
            }
        }
        
        private String GetScanResultFromFile()
        {
            if (!systemIoWrapper.FileExists(ScanResultFilename))
            {
                // Returning an empty string makes SendSuccessMessage skip the response.
                LoggerFacade.GetCurrentClassLogger().Warn("Speedup-Scan-Result couldn't be found. Filename: " + ScanResultFilename);
                return string.Empty;
            }

            return systemIoWrapper.ReadAllText(ScanResultFilename);
        }

        private SpeedupTrialScanStartErrorPayload GetErrorMessage(ErrorStates code, string details)
        {
            var error = new SpeedupTrialScanStartErrorPayload()
            {
                Details = details,
                Code = code.ToString(),
                DeviceId = deviceInformation.DeviceId,
                PartnerId = "dalrotia"
            };

            return error;
        }

        /// <summary>
        /// The suffix is drawn from 0 up to 999 and appended with no separator, so suffix 7 yields
        /// the temp base followed by 7.json.
        /// </summary>
        private string GenerateRandomFilenameInTmp()
        {
            var baseFilename = oeProductInfo.MakeFullPathInTempDirectory(DownloadFileName);
            var sufix = new Random().Next(0, 1000);
            var fileExtension = "json";

            return baseFilename + sufix + "." + fileExtension;
        }
    }
}
