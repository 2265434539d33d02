/*
 * Keeps the device's record of its administrating friend in step with the backend friends list and
 * pushes that record to the user session as an avatar update. A friends list arrives in one of two
 * ways: as the reply to a FRIENDS.LIST request, sent on an authenticated connection or on Refresh,
 * or as a FRIENDS.EV_LIST event. One administrator is chosen from it and its details are written
 * to application properties. Its photo is downloaded into the app-data pictures folder unless the
 * stored photo address already matches. Those properties in dataStorage are the shared state: the
 * handlers write them, and CreateUpdateAdministratorInfoMessage reads them back for every
 * AVATAR.UPDATE_ADMINISTRATORIMAGE request.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.FileDownloader;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof (IServiceModule))]
    public class FriendsContainer : IMessageHandler, IServiceModule
    {
        private readonly ICommunicator communicator;
        private readonly IFileDownloaderFactory photoDownloaderFactory;
        private readonly IDataStorage dataStorage;
        private readonly ISessionManager sessionManager;
        private readonly IMessageBroker messageBroker;
        internal const string DefaultWebProtocol = "https:";
        internal const string PhotoFolderName = "pictures";
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public FriendsContainer(ICommunicator communicator, IFileDownloaderFactory photoDownloaderFactory, IDataStorage dataStorage, ISessionManager sessionManager, IMessageBroker messageBroker)
        {
            this.communicator = communicator;
            this.photoDownloaderFactory = photoDownloaderFactory;
            this.dataStorage = dataStorage;
            this.sessionManager = sessionManager;
            this.messageBroker = messageBroker;
            // Handlers and message descriptors are registered before the connection event is
            // subscribed, so a friends list requested on connection can already be routed and
            // deserialized.
            RegisterMessageHandlers();
            MessageSerializer.RegisterMessages(FriendsListMessage.MessageDescriptors);
            MessageSerializer.RegisterMessage(ProfileUpdateMessages.GetAdministratorInfoMessageDescriptor);
            this.communicator.ConnectionStateChanged += CommunicatorConnectionStateChanged;
        }

        public string Name
        {
            get { return "FriendsContainer"; }
        }

        public bool Start()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        /// <summary>
        /// Nothing is kept per session; work is driven only by connection changes and incoming
        /// messages.
        /// </summary>
        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // FRIENDS.LIST.SUCCESS and FRIENDS.LIST.ERROR are not registered in
            // RegisterMessageHandlers, but RequestFriendsList passes this instance to
            // DispatchRequestAsync and both are handled here. Unlisted commands are ignored.
            switch (command)
            {
                case "FRIENDS.LIST.SUCCESS":
                case "FRIENDS.EV_LIST":
                    OnFriendsListMessageReceived(command, message, session);
                    break;
                case "FRIENDS.LIST.ERROR":
                    logger.Value.Warn("Friends.GetList Received " + command);
                    break;
                case "AVATAR.GET_ADMINISTRATORINFO":
                    // Answers the requesting session with whatever administrator properties are
                    // stored now, without contacting the backend.
                    SendAdministratorInfoUpdatedCommand(session);
                    break;
            }
        }
        public void Refresh()
        {
            // Queued on the thread pool so the caller does not wait for the dispatch; the
            // connection-change path calls RequestFriendsList on the event's own thread instead.
            ThreadPool.QueueUserWorkItem(state => RequestFriendsList());
        }

        private void CommunicatorConnectionStateChanged(object sender, StatusChangedEventArgs<ConnectionState> e)
        {
            // Only the authenticated state triggers a request; other states leave the stored
            // administrator data as it is.
            if (e.NewStatus == ConnectionState.ConnectedAutheticated)
            {
                RequestFriendsList();
            }
        }

        private void OnPhotoDownloadFailed(DownloadFileCompletedArgs e)
        {
            logger.Value.Error(e.Error, "Failed to download {0} to {1}", e.FileSource, e.FileName);
        }

        private void PhotoDownloaderDownloadFileCompleted(object sender, DownloadFileCompletedArgs e)
        {
            // Completion states other than Succeeded and Failed are ignored.
            if (e.State == CompletedState.Succeeded)
            {
                OnPhotoDownloadSucceeded(e);
            }
            else if (e.State == CompletedState.Failed)
            {
                OnPhotoDownloadFailed(e);
            }
        }

        private void OnPhotoDownloadSucceeded(DownloadFileCompletedArgs e)
        {
            // Photo properties are stored first because CreateUpdateAdministratorInfoMessage reads
            // the photo path back from dataStorage. The update goes to the session that is active
            // now, not the one that delivered the list. With no active session the properties stay
            // stored for a later AVATAR.GET_ADMINISTRATORINFO.
            SetAdministratorPhotoProperties(e);
            var session = sessionManager.GetActiveSession();
            if (session != null)
            {
                SendAdministratorInfoUpdatedCommand(session);
            }
        }

        private void SendAdministratorInfoUpdatedCommand(Session session)
        {
            var updateAdministratorInfoMessage = CreateUpdateAdministratorInfoMessage();
            // session must be non-null because its UserSid is read here.
            messageBroker.DispatchRequestAsync(updateAdministratorInfoMessage, session, this, session.UserSid);
        }

        private Message<UpdateAdministratorAvatarInfoCommand> CreateUpdateAdministratorInfoMessage()
        {
            // Every field is read from application properties, so the message reflects the last
            // stored state. If AdministratorId reads back as null, Convert.ToUInt64 yields 0;
            // non-numeric text would throw FormatException.
            var command = new UpdateAdministratorAvatarInfoCommand(
                Convert.ToUInt64(dataStorage.GetApplicationProperty("AdministratorId")),
                dataStorage.GetApplicationProperty("AdministratorPhotoPath"),
                dataStorage.GetApplicationProperty("AdministratorFirstName"),
                dataStorage.GetApplicationProperty("AdministratorLastName"),
                dataStorage.GetApplicationProperty("AdministratorEmail"));
            return Message.CreateRequest("AVATAR.UPDATE_ADMINISTRATORIMAGE", command);
        }

        private void RegisterMessageHandlers()
        {
            messageBroker.RegisterMessageHandler(this, "FRIENDS.EV_LIST", null);
            messageBroker.RegisterMessageHandler(this, "AVATAR.GET_ADMINISTRATORINFO", null);
        }

        private void RequestFriendsList()
        {
            try
            {
                var message = Message.CreateRequest("FRIENDS.LIST");
                // The active session may be null and is passed on as is. Only
                // BackendAuthenticationException is caught and logged; other exceptions leave this
                // method.
                messageBroker.DispatchRequestAsync(message, sessionManager.GetActiveSession(), this);
            }
            catch (BackendAuthenticationException ex)
            {
                logger.Value.Warn("Failed to send RequestFriendsList to backend. Reason: {0}", ex.Reason);
            }
        }

        private void SetAdministratorPhotoProperties(DownloadFileCompletedArgs e)
        {
            // Records the source address and local file path of the photo just downloaded; the
            // path is what the avatar update sends.
            dataStorage.SetApplicationProperty("AdministratorPhotoUri", e.FileSource.ToString());
            dataStorage.SetApplicationProperty("AdministratorPhotoPath", e.FileName);
        }

        private void DeleteAdministratorPhotoProperties()
        {
            dataStorage.DeleteApplicationProperty("AdministratorPhotoUri");
            dataStorage.DeleteApplicationProperty("AdministratorPhotoPath");
        }

        private Uri CreatePhotoUriFromString(string uriString)
        {
            if (String.IsNullOrEmpty(uriString))
            {
                return null;
            }
            // A protocol-relative string starting with "//" gets "https:" prepended so that it
            // parses with an explicit https scheme. Null, empty or still non-absolute text returns
            // null.
            if (uriString.StartsWith("//"))
            {
                uriString = uriString.Insert(0, DefaultWebProtocol);
            }
            Uri result;
            if (Uri.TryCreate(uriString, UriKind.Absolute, out result))
            {
                return result;
            }
            return null;
        }

        private void OnFriendsListMessageReceived(string command, string message, Session session)
        {
            // The reply and the EV_LIST event are both deserialized with the FRIENDS.LIST.SUCCESS
            // descriptor, so they share one format. A result of another type becomes null, and the
            // message is dropped.
            var friendsListMessage = MessageSerializer.DeSerializeMessage("FRIENDS.LIST.SUCCESS", message) as Message<FriendData[]>;
            if (friendsListMessage != null && friendsListMessage.Parameters != null)
            {
                var administrator = GetAdministratingFriend(friendsListMessage.Parameters);
                HandleAdministratorInfo(administrator);
                // With no administrator or no photo address, the photo properties are cleared and
                // the update is sent at once. Otherwise the update waits for the download to
                // finish, and none is sent here if the photo is already current or its address is
                // invalid.
                if (administrator != null && administrator.PhotoUri != null)
                {
                    UpdateAdministratorPhoto(administrator);
                }
                else
                {
                    SetAdministratorDefaultPhoto(session);
                }
            }
        }

        private void SetAdministratorDefaultPhoto(Session session)
        {
            DeleteAdministratorPhotoProperties();
            SendAdministratorInfoUpdatedCommand(session);
        }

        private void UpdateAdministratorPhoto(FriendData administratingFriend)
        {
            if (!WasPhotoDownloadedAlready(administratingFriend))
            {
                TryDownloadPhotoAsync(administratingFriend);
            }
        }

        private string CreatePhotoDestinationFolder()
        {
            var destinationDirectory = OeProductInfo.Instance.MakeFullPathInAppDataDirectory(PhotoFolderName);
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }
            return destinationDirectory;
        }

        private void HandleAdministratorInfo(FriendData administrator)
        {
            if (administrator == null)
            {
                dataStorage.DeleteApplicationProperty("AdministratorId");
                dataStorage.DeleteApplicationProperty("AdministratorFirstName");
                dataStorage.DeleteApplicationProperty("AdministratorLastName");
                dataStorage.DeleteApplicationProperty("AdministratorEmail");
            }
            else
            {
                // An administrator with UserId 0 or less leaves the previously stored details
                // untouched rather than deleting them.
                if (administrator.UserId > 0)
                {
                    dataStorage.SetApplicationProperty("AdministratorId", administrator.UserId.ToString());
                    dataStorage.SetApplicationProperty("AdministratorFirstName", administrator.FirstName);
                    dataStorage.SetApplicationProperty("AdministratorLastName", administrator.LastName);
                    dataStorage.SetApplicationProperty("AdministratorEmail", administrator.Email);
                }
            }
        }

        private bool WasPhotoDownloadedAlready(FriendData administratingFriend)
        {
            // An empty stored address means no photo has been recorded, so a download is needed.
            // Otherwise the stored address and the incoming PhotoUri text are compared ignoring
            // case, and a match skips the download.
            var previousPhotoUri = dataStorage.GetApplicationProperty("AdministratorPhotoUri");
            if (string.IsNullOrEmpty(previousPhotoUri))
            {
                return false;
            }
            const StringComparison comparisonType = StringComparison.InvariantCultureIgnoreCase;
            var photoUri = administratingFriend.PhotoUri;
            return previousPhotoUri.Equals(photoUri, comparisonType);
        }

        private void TryDownloadPhotoAsync(FriendData friendData)
        {
            var photoUri = CreatePhotoUriFromString(friendData.PhotoUri);
            if (photoUri != null)
            {
                // A new downloader is made for each download, and the completion handler is
                // attached before the download starts so the result is not missed.
                var downloader = photoDownloaderFactory.Create(false);
                downloader.DownloadFileCompleted += PhotoDownloaderDownloadFileCompleted;
                downloader.DownloadFileAsync(photoUri, GetDownloadFullPathOfPhoto(friendData));
            }
            else
            {
                logger.Value.Warn("Invalid Uri of friend's photo: {0}", friendData.PhotoUri);
            }
        }

        private string GetDownloadFullPathOfPhoto(FriendData friendData)
        {
            var photoDestinationFolder = CreatePhotoDestinationFolder();
            // The file is named after the user id, so a new photo for the same administrator
            // overwrites the old file; for example, UserId 42 gives 42.jpg in the pictures folder.
            var photoFileName = friendData.UserId + ".jpg";
            return Path.Combine(photoDestinationFolder, photoFileName);
        }

        private FriendData GetAdministratingFriend(FriendData[] friends)
        {
            // The highest UserId among administrators wins: with administrators 5 and 9 the id is
            // 9, and the first entry in the full array carrying id 9 is returned. An empty array,
            // or one with no administrator, gives null.
            var administrators = friends.Where(f => f.IsAdministrator());
            if (!administrators.Any())
            {
                return null;
            }
            var maxId = administrators.Max(f => f.UserId);
            return friends.First(f => f.UserId == maxId);
        }
    }
}
