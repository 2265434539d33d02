/*
 * Drives the product's self-update: an UpdateAvailable event starts an asynchronous download into
 * the temp directory, a successful download stores the file path and asks the start notifier for
 * permission, and its UpdateCanBeStarted event runs the updater on that file with quiet install
 * switches. The isDownloading flag, checked and set under a lock in StartDownload, keeps one
 * download in flight and is cleared by the completion handler. Separately,
 * UpgradeVersionAndLanguage compares the running version and language with the saved previous
 * ones, announces a change to clients and subscribers, then saves the current values.
 */
using NotifUpdateSuccessResponse = Dalrotia.OE.WinCore.Interface.NotifUpdateSuccessResponse;
using System;
using System.ComponentModel.Composition;
using System.IO;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.FileDownloader;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IUpdateManager))]
    class UpdateManager : IUpdateManager, IDisposable
    {
        /// <summary>
        /// Fallback target used when the Uri's file name is empty or not an executable; the
        /// constructor sets it to a fixed name in the temp directory.
        /// </summary>
        internal string DefaultDownloadFileName { get; set; }

        internal string LocalDownloadFileName { get; private set; }

        /// <summary>
        /// Last outcome of a download attempt, written by StartDownload on setup errors and by the
        /// completion handlers.
        /// </summary>
        internal DownloadStatus DownloadStatus { get; private set; }
        
        public event EventHandler<ProductUpdateArguments> ProductChanged;

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly IMessageBroker messageBroker;
        private readonly IUpdateAvailibilityNotifier updateAvailibilityNotifier;
        private readonly IRegistryAccess registryAccess;
        private readonly ISessionManager sessionManager;
        private readonly IUpdateStartNotifier updateStartNotifier;
        private readonly IFileDownloaderFactory fileDownloaderFactory;

        private IUpdater updater;
        private bool isDownloading;

        /// <summary>
        /// Set by a successful download; UpdateCanBeStarted passes it to the updater.
        /// </summary>
        private string updateFilePath;

        [ImportingConstructor]
        public UpdateManager(IFileDownloaderFactory fileDownloaderFactory, IUpdater updater, IUpdateAvailibilityNotifier updateAvailibilityNotifier, IRegistryAccess registryAccess, ISessionManager sessionManager, IUpdateStartNotifier updateStartNotifier, IMessageBroker messageBroker)
        {
            DefaultDownloadFileName = OeProductInfo.Instance.MakeFullPathInTempDirectory("dalrotia_oe_client_en.exe");

            this.fileDownloaderFactory = fileDownloaderFactory;
            this.updater = updater;
            this.updateAvailibilityNotifier = updateAvailibilityNotifier;
            this.registryAccess = registryAccess;
            this.sessionManager = sessionManager;
            this.updateStartNotifier = updateStartNotifier;
            this.messageBroker = messageBroker;

            isDownloading = false;

            InitUpdateAvailableEventHandler();
            InitUpdateStartEventHandler();
            InitMessageDescriptors();
        }

        private void InitUpdateAvailableEventHandler()
        {
            updateAvailibilityNotifier.UpdateAvailable += OnUpdateAvailable;
        }

        private void InitUpdateStartEventHandler()
        {
            updateStartNotifier.UpdateCanBeStarted += UpdateCanBeStarted;
        }

        private void UpdateCanBeStarted(object sender, System.EventArgs eventArgs)
        {
            // Runs the downloaded installer with install, quiet and no-restart switches plus the
            // partner id from product info.
            updater.ApplyUpdate(updateFilePath, $"/install /quiet /norestart CALLER_PARTNER_ID={OeProductInfo.Instance.PartnerId}");
        }

        private void OnUpdateAvailable(object sender, WinCore.Interface.EventArgs<Uri> eventArgs)
        {
            StartDownload(eventArgs.Value);
        }

        private void InitMessageDescriptors()
        {
            MessageSerializer.RegisterMessage(Dalrotia.OE.WinCore.Interface.NotifMessages.NotifUpdateSuccessDescriptor);
        }

        private bool ProductWasChanged()
        {
            var previousVersion = OeProductInfo.Instance.PreviousVersion;
            // With no saved previous version there is nothing to compare, so no change is
            // reported; SaveCurrentVersion then records the current one.
            if (previousVersion == null)
                return false;

            // A change is either a higher version or a different language, e.g. 2.1 after 2.0, or
            // the same version with the language going from en to de; a lower version in the same
            // language counts as no change.
            bool versionIsGreater = OeProductInfo.Instance.CurrentVersion.CompareTo(previousVersion) > 0;
            bool vpsLanguageHaschanged = OeProductInfo.Instance.CurrentLanguageName != OeProductInfo.Instance.PreviousLanguageName;
            return (versionIsGreater || vpsLanguageHaschanged);
        }

        private void SaveCurrentVersion()
        {
            OeProductInfo.Instance.PreviousVersion = OeProductInfo.Instance.CurrentVersion;
            OeProductInfo.Instance.PreviousLanguageName = OeProductInfo.Instance.CurrentLanguageName;
            // The version string is also written to the launcherVersion value under the fixed
            // registry key.
            registryAccess.SetValue(@"HKEY_CLASSES_ROOT\{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}", "launcherVersion", OeProductInfo.Instance.CurrentVersion.ToString(), RegistryView.Primary);
        }

        public void UpgradeVersionAndLanguage()
        {
            if (ProductWasChanged())
            {
                logger.Value.Debug("Launcher was updated from {0} to version {1} from language {2} to language {3} ",
                    OeProductInfo.Instance.PreviousVersion,
                    OeProductInfo.Instance.CurrentVersion,
                    OeProductInfo.Instance.PreviousLanguageName,
                    OeProductInfo.Instance.CurrentLanguageName);

                DispatchUpdateSuccessNotification();
                ProductChanged.SafeInvoke(this, new ProductUpdateArguments(
                        OeProductInfo.Instance.PreviousVersion, 
                        OeProductInfo.Instance.CurrentVersion,
                        OeProductInfo.Instance.PreviousLanguageName,
                        OeProductInfo.Instance.CurrentLanguageName));
            }

            // Saving runs after the notifications and whether or not a change was found, so the
            // previous values they report are still the old ones.
            Catch.All(SaveCurrentVersion);
        }

        private void DispatchUpdateSuccessNotification()
        {
            var updateResponse = new NotifUpdateSuccessResponse(OeProductInfo.Instance.CurrentVersion.ToString());
            var notificationMsg = Dalrotia.OE.WinCore.Interface.Message.CreateNotification("NOTIF.UPDATE.SUCCESS", updateResponse);
            // Sent to the active session as a notification, not a response, since no request
            // started it.
            messageBroker.DispatchNotificationAsync(notificationMsg, sessionManager.GetActiveSession());
        }

        public void StartDownload(Uri downloadUri)
        {
            // The lock makes the check and set of isDownloading one step, so two UpdateAvailable
            // events arriving together start one download; the later one is logged and dropped.
            lock (this)
            {
                if (isDownloading)
                {
                    logger.Value.Warn("Download from {0} was skipped because a download was already started.", downloadUri);
                    return;
                }
                try
                {
                    // Despite returning nothing, this sets LocalDownloadFileName, which the
                    // download below writes to.
                    GetLocalDownloadFullPath(downloadUri.LocalPath);
                    logger.Value.Debug("Start download from {0} to {1} ", downloadUri.ToString(),
                        LocalDownloadFileName);

                    // Set before starting so a setup exception can reset it in the catch;
                    // otherwise it stays true until DownloadCompleted clears it.
                    isDownloading = true;
                    var fileDownloader = fileDownloaderFactory.Create(false);
                    fileDownloader.DownloadFileCompleted += DownloadCompleted;
                    fileDownloader.DownloadFileAsync(downloadUri, LocalDownloadFileName);
                }
                catch (Exception ex)
                {
                    isDownloading = false;
                    logger.Value.Error(ex, "Error on downloading update file.");
                    DownloadStatus = DownloadStatus.DownloadError;
                    
                }
            }
        }

        private string GetFileNameFromUri(string localPathFromUri)
        {
            try
            {
                return Path.GetFileName(localPathFromUri);
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Invalid path {0}", localPathFromUri);
                return null;
            }
        }

        public void GetLocalDownloadFullPath(string localPathFromUri)
        {
            var fileName = GetFileNameFromUri(localPathFromUri);

            // E.g. "/files/setup_2.exe" gives "setup_2.exe" in the temp directory, while
            // "/files/setup.msi" or a path ending in '/' gives a non-exe or empty name and falls
            // back to the default. The test is a substring match, so "a.exe.zip" also passes.
            if (string.IsNullOrEmpty(fileName) || !fileName.Contains(".exe"))
            {
                LocalDownloadFileName = DefaultDownloadFileName;
                return;
            }

            LocalDownloadFileName = OeProductInfo.Instance.MakeFullPathInTempDirectory(fileName);
       }

        private void DownloadCompleted(object sender, DownloadFileCompletedArgs e)
        {
            // Cleared first so a new download can start whatever the outcome; a state other than
            // the three listed only clears the flag.
            isDownloading = false;

            if (e.State == CompletedState.Succeeded)
                OnDownloadSucceeded(e);
            else if (e.State == CompletedState.Faulted)
                OnDownloadError(e);
            else if (e.State == CompletedState.Cancelled)
                OnDownloadCanceled(e);
        }

        private void OnDownloadSucceeded(DownloadFileCompletedArgs e)
        {
            DownloadStatus = DownloadStatus.DownloadCompleted;
            updateFilePath = e.FileName;
            logger.Value.Debug("Update file downloaded successfully to {0}", updateFilePath);

            // Applying is not done here; the start notifier decides when, and its
            // UpdateCanBeStarted event leads to ApplyUpdate.
            updateStartNotifier.NotifyForUpdateCanBeStarted();
        }

        private void OnDownloadCanceled(DownloadFileCompletedArgs e)
        {
            DownloadStatus = DownloadStatus.DownloadCanceled;
            logger.Value.Debug("Download of update file {0} was canceled.", e.FileSource);
        }

        private void OnDownloadError(DownloadFileCompletedArgs e)
        {
            DownloadStatus = DownloadStatus.DownloadError;
            logger.Value.Error(e.Error, "Download of update file {0} failed: {1}", e.FileSource, e.Error);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the updater is disposed, and only if it implements IDisposable; nulling the
                // field makes a second Dispose do nothing.
                if (updater is IDisposable)
                {
                    ((IDisposable)updater).Dispose();
                    updater = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
    }
}
