/*
 * Keeps a user's first name, last name and avatar in per-SID data storage and pushes them to the
 * logged-on session. Incoming PROFILE.EV_UPDATE messages are compared property by property with
 * what is stored. Changed names are written or deleted, and a changed avatar URL starts an
 * asynchronous download into a per-user file under the app-data pictures folder. A named semaphore
 * is taken before each download and released by the completion, error or cancel handler. The SID
 * being downloaded for is kept in a field, so the completion handler can store the URL and send
 * PROFILEINFO.UPDATE.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;

    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Message;
    using Dalrotia.OE.WinCore.Utility;

    [Export(typeof(IProfileInfo))]
    public class ProfileInfo : IMessageHandler, IProfileInfo
    {
        internal const string AvatarPropertyName = "Avatar";

        internal const string AvatarUrlPropertyName = "AvatarUrl";

        internal const string FirstNamePropertyName = "FirstName";

        internal const string LastNamePropertyName = "LastName";

        /// <summary>
        /// Ends with a backslash so a file name can be appended directly, as
        /// SetUniqueAvatarFilename does.
        /// </summary>
        internal static readonly string PictureDestination = OeProductInfo.Instance.MakeFullPathInAppDataDirectory(@"pictures\");

        internal const string AvatarImageFolder = "pictures";

        internal const string FileExtension = ".jpg";

        internal const string DefaultWebProtocol = "https:";

        /// <summary>
        /// Static, so every instance in this process shares one handle, and each constructor
        /// replaces it.
        /// </summary>
        private static Semaphore avatarPictureSemaphore;

        private readonly ICommunicator communicator;

        private readonly IFileDownloader downloader;

        private readonly IDataStorage dataStorage;

        /// <summary>
        /// Set when a download starts and read by OnDownloadFileCompleted, which has no other way
        /// to know which user the file belongs to.
        /// </summary>
        private string currentUserSid;

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public ProfileInfo(ICommunicator communicator, [Import(RequiredCreationPolicy = CreationPolicy.NonShared)] IFileDownloader downloader, IDataStorage dataStorage)
        {
            this.communicator = communicator;
            this.downloader = downloader;
            this.dataStorage = dataStorage;

            this.RegisterMessageHandlers();
            this.RegisterMessages();

            // Opened or created under a fixed Global name, so instances in other processes that
            // open the same name serialize avatar file access through the same lock.
            avatarPictureSemaphore = SemaphoreUtilities.OpenExistingOrCreateNewIfNotExisting(
                @"Global\AvatarPictureLock",
                WellKnownSidType.WorldSid,
                null,
                SemaphoreRights.FullControl,
                AccessControlType.Allow);

            this.SetDownloaderEvents();
        }

        private void RegisterMessages()
        {
            MessageSerializer.RegisterMessage(ProfileUpdateMessages.GetProfileInfoMessageDescriptor);
            MessageSerializer.RegisterMessage(ProfileUpdateMessages.ProfileEvUpdateMessageDescriptor);
        }

        private void RegisterMessageHandlers()
        {
            this.communicator.RegisterMessageHandler(this, "PROFILEINFO.GET", null);
            this.communicator.RegisterMessageHandler(this, "PROFILE.EV_UPDATE", null);
        }

        internal static Uri CreatePictureUriFromString(string uriString)
        {
            if (string.IsNullOrEmpty(uriString))
            {
                return null;
            }

            // A value starting with "//" gets "https:" put in front, so protocol-relative URLs
            // parse as absolute; relative or malformed strings give null.
            if (uriString.StartsWith("//"))
            {
                uriString = uriString.Insert(0, DefaultWebProtocol);
            }

            Uri uri;
            if (!Uri.TryCreate(uriString, UriKind.Absolute, out uri))
            {
                return null;
            }

            return uri;
        }

        public void UpdateProfileInfo(string userSid, ProfileInfoData profileInfoData)
        {
            // Any of the three steps can set this flag, and one update message covers all changes.
            // For an avatar change, this message goes out before the download finishes, and
            // OnDownloadFileCompleted sends another once the file is in place.
            var updated = false;

            this.UpdateAvatarImage(userSid, profileInfoData.PictureUrl, ref updated);
            this.UpdateFirstName(userSid, profileInfoData.FirstName, ref updated);
            this.UpdateLastName(userSid, profileInfoData.LastName, ref updated);

            if (updated)
            {
                this.SendProfileInfoUpdatedCommand(userSid);
            }
        }

        private void UpdateAvatarImage(string userSid, string pictureUrl, ref bool wasAvatarImageUpdated)
        {
            var pictureUri = CreatePictureUriFromString(pictureUrl);

            // Compared on the normalized absolute URI, so the "//" and "https:" forms of the same
            // picture count as unchanged. A missing or invalid URL compares as null.
            if (this.WasPropertyChanged(userSid, AvatarUrlPropertyName, pictureUri == null ? null : pictureUri.AbsoluteUri))
            {
                this.UpdateAvatarImage(userSid, pictureUrl);

                wasAvatarImageUpdated = true;
            }
        }

        private void UpdateFirstName(string userSid, string firstName, ref bool wasFirstNameUpdated)
        {
            if (this.WasPropertyChanged(userSid, FirstNamePropertyName, firstName))
            {
                this.UpdateDataStorageInfo(userSid, FirstNamePropertyName, firstName);

                wasFirstNameUpdated = true;
            }
        }

        private void UpdateLastName(string userSid, string lastName, ref bool wasLastNameUpdated)
        {
            if (this.WasPropertyChanged(userSid, LastNamePropertyName, lastName))
            {
                this.UpdateDataStorageInfo(userSid, LastNamePropertyName, lastName);

                wasLastNameUpdated = true;
            }
        }

        private bool WasPropertyChanged(string userSid, string propertyName, string newValue)
        {
            var currentPropertyValue = this.dataStorage.GetUserProperty(userSid, propertyName);

            // string.Compare is culture-sensitive and case-sensitive. Null differs from an empty
            // string, so an empty new value against a missing property still counts as a change.
            if (string.Compare(currentPropertyValue, newValue) != 0)
            {
                return true;
            }

            return false;
        }

        private void UpdateDataStorageInfo(string userSid, string propertyName, string newPropertyValue)
        {
            // Empty or null values remove the property instead of storing an empty string.
            if (string.IsNullOrEmpty(newPropertyValue))
            {
                this.dataStorage.DeleteUserProperty(userSid, propertyName);
                return;
            }

            this.dataStorage.SetUserProperty(userSid, propertyName, newPropertyValue);
        }

        private void UpdateAvatarImage(string userSid, string pictureUrl)
        {
            var pictureUri = CreatePictureUriFromString(pictureUrl);
            if (pictureUri != null)
            {
                this.UpdateAvatarImage(userSid, pictureUri);
            }
            else
            {
                this.RevertToDefaultAvatar(userSid);
            }
        }

        private void UpdateAvatarImage(string userSid, Uri picture)
        {
            var storedUrl = this.dataStorage.GetUserProperty(userSid, AvatarUrlPropertyName);

            this.logger.Value.Debug("Url of currently loaded Avatar picture: " + storedUrl);
            this.logger.Value.Debug("Url of new Avatar picture: " + picture.AbsoluteUri);

            // AvatarUrl is stored only after a successful download, so a failed or canceled
            // download leaves the old URL and the next update tries again.
            if (picture.AbsoluteUri.Equals(storedUrl))
            {
                return;
            }

            this.logger.Value.Debug("Picture changed starting to update Avatar picture.");
            this.EnsurePictureFolderExists();
            this.currentUserSid = userSid;
            // Blocks until any other holder, in this or another process, releases the lock. The
            // matching release happens in one of the three downloader handlers, not here.
            avatarPictureSemaphore.WaitOne();

            // Reuses the user's existing avatar file path, so a new picture overwrites the old
            // file.
            var filename = this.GetDestination(userSid);
            this.downloader.DownloadFileAsync(picture, filename);
        }

        private void SetDownloaderEvents()
        {
            this.downloader.DownloadFileCompleted += this.OnDownloadFileCompleted;
            this.downloader.DownloadFileError += this.OnDownloadFileError;
            this.downloader.DownloadFileCanceled += this.OnDownloadFileCanceled;
        }

        private void OnDownloadFileCanceled(object sender, DownloadFileBaseArgs eventArgs)
        {
            // Each of the three downloader outcomes releases the semaphore taken in
            // UpdateAvatarImage, pairing one release with each WaitOne.
            avatarPictureSemaphore.Release();
        }

        private void OnDownloadFileCompleted(object sender, DownloadFileBaseArgs eventArgs)
        {
            this.logger.Value.Debug("New picture was downloaded: {0} -> {1}", eventArgs.FileSource.AbsoluteUri, eventArgs.FileName);
            // Released before storing the URL, so the lock spans only the download and file write.
            avatarPictureSemaphore.Release();

            this.dataStorage.SetUserProperty(this.currentUserSid, AvatarUrlPropertyName, eventArgs.FileSource.AbsoluteUri);

            this.SendProfileInfoUpdatedCommand(this.currentUserSid);
        }

        private void OnDownloadFileError(object sender, DownloadFileErrorArgs eventArgs)
        {
            avatarPictureSemaphore.Release();

            this.logger.Value.Error(
                eventArgs.Error,
                "Failed to download: {0} ({1} => {2})",
                eventArgs.Error.Message,
                eventArgs.FileSource.AbsoluteUri,
                eventArgs.FileName);
        }

        private void EnsurePictureFolderExists()
        {
            if (!Directory.Exists(PictureDestination))
            {
                Directory.CreateDirectory(PictureDestination);
            }
        }

        internal string GetDestination(string userSid)
        {
            // The first call for a user creates and stores a GUID-based file name, so later calls,
            // including those from SendProfileInfoUpdatedCommand, return the same path.
            return this.GetStoredUserAvatarName(userSid) ?? this.SetUniqueAvatarFilename(userSid);
        }

        internal string GetStoredUserAvatarName(string userSid)
        {
            return this.dataStorage.GetUserProperty(userSid, AvatarPropertyName);
        }

        private string SetUniqueAvatarFilename(string userSid)
        {
            string filename = PictureDestination + Guid.NewGuid() + FileExtension;
            this.dataStorage.SetUserProperty(userSid, AvatarPropertyName, filename);
            return filename;
        }

        private void RevertToDefaultAvatar(string userSid)
        {
            // Taken so the file is not deleted while a download may be writing it; the finally
            // releases the lock even when deletion throws.
            avatarPictureSemaphore.WaitOne();

            try
            {
                string filename = this.GetStoredUserAvatarName(userSid);
                // File.Exists returns false for a null name, so a user without a stored avatar
                // file gets nothing cleared and no message.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                    this.dataStorage.DeleteUserProperty(userSid, AvatarPropertyName);
                    this.dataStorage.DeleteUserProperty(userSid, AvatarUrlPropertyName);

                    this.SendProfileInfoUpdatedCommand(userSid);
                }
            }
            finally
            {
                avatarPictureSemaphore.Release();
            }
        }

        private void SendProfileInfoUpdatedCommand(string userSid)
        {
            // Calling GetDestination here may create and store a file name even if no picture has
            // been downloaded yet.
            var downloadedPicture = this.GetDestination(userSid);

            this.logger.Value.Debug("Dispatch ProfileInfoUpdate message to Systray/Minigui: {0}", downloadedPicture);

            var parameters = new ProfileInfoData
                                 {
                                     PictureUrl = downloadedPicture,
                                     FirstName = this.GetFirstName(),
                                     LastName = this.GetLastName()
                                 };

            var messageData = new UpdateProfileInfoCommand(parameters);
            var message = new Message<UpdateProfileInfoCommand>(new MessageCommand("PROFILEINFO.UPDATE"), messageData);

            // Sent to the logged-on user's session, whichever SID was updated.
            this.communicator.DispatchMessage("PROFILEINFO.UPDATE", MessageSerializer.SerializeMessage(message), SessionUtils.GetLoggedOnUserSid());
        }

        private string GetFirstName()
        {
            var connectionStatus = this.communicator.GetConnectionState();
            // With an unknown connection state the names are sent as empty strings. Otherwise they
            // come from the logged-on user's properties, not from the SID passed to
            // SendProfileInfoUpdatedCommand.
            if (connectionStatus == ConnectionState.Unknown)
            {
                return string.Empty;
            }

            return this.dataStorage.GetUserProperty(SessionUtils.GetLoggedOnUserSid(), FirstNamePropertyName);
        }

        private string GetLastName()
        {
            var connectionStatus = this.communicator.GetConnectionState();
            if (connectionStatus == ConnectionState.Unknown)
            {
                return string.Empty;
            }

            return this.dataStorage.GetUserProperty(SessionUtils.GetLoggedOnUserSid(), LastNamePropertyName);
        }

        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            // Commands are matched by exact, case-sensitive equality against the two registered
            // names, and any other command is ignored.
            if (command.Equals("PROFILEINFO.GET"))
            {
                this.SendProfileInfoUpdatedCommand(SessionUtils.GetLoggedOnUserSid());
                return;
            }

            if (command.Equals("PROFILE.EV_UPDATE"))
            {
                var msg = MessageSerializer.DeSerializeMessage("PROFILE.EV_UPDATE", message) as Message<ProfileEvUpdateCommand>;

                // A message that is not a ProfileEvUpdateCommand, or that has no parameters, is
                // dropped silently.
                if (msg == null || msg.Parameters == null)
                {
                    return;
                }

                // Updates always target the logged-on user's SID.
                this.UpdateProfileInfo(SessionUtils.GetLoggedOnUserSid(), new ProfileInfoData(msg.Parameters));
            }
        }
    }
}
