using System;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Downloads a product update and installs it. The download waits until no other component
    /// objects, and UpgradeVersion reports a version change after restart.
    /// </summary>
    internal class UpdateManager : IMessageHandler, IDisposable
    {
        private readonly ICommunicator communicator;
        private readonly IUpdateAvailibilityNotifier updateAvailibilityNotifier;
        private readonly IRegistryAccess registryAccess;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Neither field is readonly, because Dispose sets both to null after disposing them.
        /// </summary>
        private IFileDownloader fileDownloader;
        private IUpdater updater;
        /// <summary>
        /// Time to wait for an UPDATER.DENY_UPDATE reply after announcing a pending update.
        /// </summary>
        private static readonly TimeSpan DefaultUpdateDenyWaitTime = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Time to sleep after a denial before the pending update is announced again.
        /// </summary>
        private static readonly TimeSpan DefaultUpdatePostponeTime = TimeSpan.FromMinutes(5);

        public UpdateManager(ICommunicator communicator, IFileDownloader fileDownloader, IUpdater updater, IUpdateAvailibilityNotifier updateAvailibilityNotifier, IRegistryAccess registryAccess)
        {
            // This is set before anything else because GetLocalDownloadFullPath falls back to it
            // when the link does not name an exe.
            DefaultDownloadFileName = OeProductInfo.Instance.MakeFullPathInTempDirectory("dalrotia_oe_client_en.exe");
            this.communicator = communicator;
            this.fileDownloader = fileDownloader;
            this.updater = updater;
            this.updateAvailibilityNotifier = updateAvailibilityNotifier;
            this.registryAccess = registryAccess;
            UpdateDenyWaitTime = DefaultUpdateDenyWaitTime;
            UpdatePostponeTime = DefaultUpdatePostponeTime;

            // Event and message handlers are attached last, once every field they use is set; from
            // then on, downloads and denials can arrive at any time.
            InitUpdateAvailableEventHandler();
            InitFileDownloadEventHandlers();
            InitMessageDescriptors();
            InitMessageHandlers();
        }

        public event EventHandler ProductUpdated;

        /// <summary>
        /// Value that indicates whether the pending update was denied
        /// </summary>
        public bool UpdateBlocked { get; protected set; }

        /// <summary>
        /// The generic download file name used when the download link does not name an executable
        /// </summary>
        internal string DefaultDownloadFileName { get; set; }

        /// <summary>
        /// Gets the full local path (with file name) of the end user product.
        /// </summary>
        internal string LocalDownloadFileName { get; private set; }

        /// <summary>
        /// Return the status of the download
        /// </summary>
        internal DownloadStatus DownloadStatus { get; private set; }

        /// <summary>
        /// Both timings can be shortened through the internal setters; WaitForPendingUpdateResponse
        /// reads them on each pass.
        /// </summary>
        public TimeSpan UpdateDenyWaitTime { get; internal set; }
        public TimeSpan UpdatePostponeTime { get; internal set; }

        #region update available
        private void InitUpdateAvailableEventHandler()
        {
            updateAvailibilityNotifier.UpdateAvailable += OnUpdateAvailable;
        }

        private void OnUpdateAvailable(object sender, Dalrotia.OE.WinCore.Interface.EventArgs<Uri> eventArgs)
        {
            // This is the entry point of the update flow: every URI from the notifier goes
            // straight into StartDownload.
            StartDownload(eventArgs.Value);
        }
        #endregion

        private void InitMessageHandlers()
        {
            // Only denials are handled; HandleMessage turns them into UpdateBlocked = true.
            communicator.RegisterMessageHandler(this, "UPDATER.DENY_UPDATE");
        }

        private void InitMessageDescriptors()
        {
            // The success-response descriptor is registered here so SendUpdateSuccessMessage can
            // serialize NOTIF.UPDATE.SUCCESS.
            MessageSerializer.RegisterMessage(NotifMessages.NotifUpdateSuccessDescriptor);
        }

        /// <summary>
        /// Detects whether a product update took place.
        /// </summary>
        /// <remarks> Because of the way how the launcher is updated it is not possible to use events to recognize the change of the product. </remarks>
        /// <returns>True if product was updated, false otherwise.</returns>
        private bool ProductWasUpdated()
        {
            // PreviousVersion holds the version saved by SaveCurrentVersion on an earlier run.
            Version previousVersion = OeProductInfo.Instance.PreviousVersion;

            if (previousVersion == null)
            {
                // it is not our task to set the previous version here (e.g. wanted to be saved in registry) -> so return false
                return false;
            }

            // Example: current 2.1.0 against previous 2.0.5 gives CompareTo 1, so true; equal
            // versions or a downgrade give false.
            bool version = OeProductInfo.Instance.Version.CompareTo(previousVersion) > 0;
            return version;
        }

        /// <remarks>
        /// On a product update this part is needed to handle the situation on upgrade.
        /// The launcher at version X (installed by Antivirus setup) is running and must be replaced
        /// by the launcher at version X+1 (installed via this update manager). On this update we need
        /// to send a notification to the user.
        /// To handle such situations the AAM must always save the version of the launcher at its own
        /// version number even if the launcher does not match this version.
        /// </remarks>
        private void SaveCurrentVersion()
        {
            // Updates the in-memory previous version and persists it as the "launcherVersion"
            // registry value, so later comparisons see equal versions and the notification is not
            // repeated.
            OeProductInfo.Instance.PreviousVersion = OeProductInfo.Instance.Version;
            registryAccess.SetValue("HKEY_CLASSES_ROOT\\{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}", "launcherVersion",
                OeProductInfo.Instance.Version.ToString(), RegistryView.Default);
        }

        /// <summary>
        /// Upgrade deviceid, dispatch notification about successful update and raise ProductUpdated if a Product update occurred.
        /// </summary>
        public void UpgradeVersion()
        {
            // The device id is upgraded on every call, whether or not the version changed.
            var machineIdMapper = new MachineIdMapper(communicator, new DataStorage(), EventTracker.Instance);
            machineIdMapper.UpgradeDeviceId();

            if (ProductWasUpdated())
            {
                logger.Value.Debug("Launcher was updated from version {0} to version {1}",
                                  OeProductInfo.Instance.PreviousVersion, OeProductInfo.Instance.Version);
                // Order: a tooltip to the logged-on user, then the success message to the backend,
                // then the ProductUpdated event.
                DispatchUpdateNotification();
                SendUpdateSuccessMessage();
                ProductUpdated.SafeInvoke(this, EventArgs.Empty);
            }

            // Saving must come after ProductWasUpdated; saving first would make the two versions
            // equal and hide every update.
            Catch.All(SaveCurrentVersion);

        }

        private void SendUpdateSuccessMessage()
        {
            // When not connected, the success message is skipped and never resent, because the
            // version is saved right afterwards.
            if (communicator.GetConnectionState() == ConnectionState.Connected)
            {
                logger.Value.Debug("Sending NOTIF.UPDATE.SUCCESS ...");
                var response = new NotifUpdateSuccessResponse(OeProductInfo.Instance.Version.ToString());
                var message = new Message<NotifUpdateSuccessResponse>(new WinCore.Interface.Message.MessageResponse("NOTIF.UPDATE.SUCCESS"), response);

                try
                {
                    communicator.SendMessageWithAuthentication(message);
                }
                catch (BackendAuthenticationException e)
                {
                    logger.Value.Warn("Sending NOTIF.UPDATE.SUCCESS failed. Reason: {0}", e.Reason);
                }
            }
        }

        /// <summary>
        /// Runs when another component replies to UPDATER.PENDING_UPDATE. It only sets the flag,
        /// and WaitForPendingUpdateResponse checks that flag once its wait is over.
        /// </summary>
        public void HandleMessage(string command, string message, MessageAcl messageAcl = MessageAcl.Admin)
        {
            switch (command)
            {
                case "UPDATER.DENY_UPDATE":
                    UpdateBlocked = true;
                    break;
            }
        }

        /// <summary>
        /// The loop blocks the download-completion thread. Each pass clears the flag, announces the
        /// update and sleeps 10 seconds. A denial seen after that sleep adds a 5-minute sleep, and
        /// the pass repeats. The loop ends after the first 10-second window with no denial, however
        /// many rounds that takes.
        /// </summary>
        private void WaitForPendingUpdateResponse()
        {
            do
            {
                // Clearing the flag before each announcement keeps a denial from an earlier round
                // from blocking this one.
                UpdateBlocked = false;
                SendPendingUpdate();
                WaitForUpdateDenyUpdate();

                if (UpdateBlocked)
                {
                    PostponeUpdate();
                }
            } while (UpdateBlocked);
        }

        private void PostponeUpdate()
        {
            EventTracker.Instance.TrackEventAsync("Launcher Update Postponed");
            logger.Value.Debug("Update was blocked. Wait {0} minutes before asking again.", UpdatePostponeTime.TotalMinutes);
            System.Threading.Thread.Sleep(UpdatePostponeTime);
        }

        private void WaitForUpdateDenyUpdate()
        {
            System.Threading.Thread.Sleep(UpdateDenyWaitTime);
        }

        private void SendPendingUpdate()
        {
            logger.Value.Debug("Send pending update");
            var message = new Dalrotia.OE.WinCore.Interface.Message(new WinCore.Interface.Message.MessageCommand("UPDATER.PENDING_UPDATE"));
            // UpdatePreconditionChecker listens for this command and answers with
            // UPDATER.DENY_UPDATE while an MSI installation is running.
            communicator.DispatchMessage(message.Command, MessageSerializer.SerializeMessage(message));
        }

        public void StartDownload(Uri downloadUri)
        {
            try
            {
                // Despite its name, this call returns nothing and sets LocalDownloadFileName,
                // which the next two lines use.
                GetLocalDownloadFullPath(downloadUri.LocalPath);
                logger.Value.Debug("Start download from {0} to {1} ", downloadUri, LocalDownloadFileName);
                // The download runs asynchronously and its outcome arrives through the downloader
                // events. Only synchronous failures, such as a null URI, reach the catch and set
                // DownloadError.
                fileDownloader.DownloadFileAsync(downloadUri, LocalDownloadFileName);
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Error on downloading update file.");
                DownloadStatus = DownloadStatus.DownloadError;
            }
        }

        private string GetFileNameFromUri(string localPathFromUri)
        {
            try
            {
                // Path.GetFileName throws on invalid path characters; the error is logged and null
                // is returned, so the caller falls back to the default name.
                return System.IO.Path.GetFileName(localPathFromUri);
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Invalid path {0}", localPathFromUri);
            }

            return null;
        }

        /// <summary>
        /// Sets the full path of the file to download on the local machine: the file name from the link in the local temp directory if the file is an exe, otherwise the generic name
        /// </summary>
        /// <param name="localPathFromUri">The local path part of the download link.</param>
        public void GetLocalDownloadFullPath(string localPathFromUri)
        {
            var downloadFileName = GetFileNameFromUri(localPathFromUri);

            // Example: "/files/setup_2.3.exe" gives "setup_2.3.exe" in the temp directory, while
            // "/files/latest" gives the default name. The check is a case-sensitive substring
            // match, so "A.EXE" falls back and "a.exe.zip" does not.
            if (string.IsNullOrEmpty(downloadFileName) || !downloadFileName.Contains(".exe"))
            {
                LocalDownloadFileName = DefaultDownloadFileName;
            }
            else
            {
                LocalDownloadFileName = OeProductInfo.Instance.MakeFullPathInTempDirectory(downloadFileName);
            }
        }

        #region download
        private void InitFileDownloadEventHandlers()
        {
            // These are the only downloader events subscribed to; progress is not tracked.
            fileDownloader.DownloadFileCompleted += DownloadCompleted;
            fileDownloader.DownloadFileCanceled += DownloadCanceled;
            fileDownloader.DownloadFileError += DownloadError;
        }

        private void DownloadCompleted(object sender, Dalrotia.OE.WinCore.Interface.DownloadFileBaseArgs e)
        {
            // The status is set before the potentially long wait, so it reads Completed while the
            // update is still being deferred.
            DownloadStatus = DownloadStatus.DownloadCompleted;
            logger.Value.Debug("Update file completed downloaded " + e.FileName);
            WaitForPendingUpdateResponse();
            // The installer path is the file name reported by the downloader event, not
            // LocalDownloadFileName.
            updater.ApplyUpdate(e.FileName, " /install /quiet /norestart");
        }

        private void DownloadCanceled(object sender, Dalrotia.OE.WinCore.Interface.DownloadFileBaseArgs e)
        {
            DownloadStatus = DownloadStatus.DownloadCanceled;
            logger.Value.Debug("Download of update file {0} to {1} was canceled.", e.FileSource, e.FileSource);
        }

        private void DownloadError(object sender, DownloadFileErrorArgs e)
        {
            DownloadStatus = DownloadStatus.DownloadError;
            logger.Value.Error("Download of update file {0} to {1} failed: {2}", e.FileSource, e.FileSource, e.Error);
        }
        #endregion download

        private void DispatchUpdateNotification()
        {
            // The product-updated text is shown as a tooltip and is dispatched to the session of
            // the logged-on user.
            var notifCommand = new NotifMessageCommand(Dalrotia.OE.ServiceHost.Properties.ResourcesEvreBexServiceHost.ProductWasUpdatedMessage)
            {
                Display = "tooltip"
            };

            var message = new Message<NotifMessageCommand>(new WinCore.Interface.Message.MessageCommand("NOTIF.MESSAGE"), notifCommand);
            communicator.DispatchMessage("NOTIF.MESSAGE", MessageSerializer.SerializeMessage(message), SessionUtils.GetLoggedOnUserSid());
        }

        #region Implement dispose pattern

        /// <summary>
        /// Setting each field to null after disposing it means a second Dispose call does nothing.
        /// The updater is disposed only when its concrete type implements IDisposable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources
                if (fileDownloader != null)
                {
                    fileDownloader.Dispose();
                    fileDownloader = null;
                }

                if (updater is IDisposable)
                {
                    ((IDisposable)updater).Dispose();
                    updater = null;
                }
            }
        }

        /// <summary>
        /// Dispose managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
