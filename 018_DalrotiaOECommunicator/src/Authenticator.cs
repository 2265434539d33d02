/*
 * Logs the current Windows user into the backend through the injected SecureConnection by one of
 * three routes: a stored backend token, a one-time custom kit token, or an anonymous device token.
 * Each route builds a request, runs it with ExecuteRequest, casts the reply to a typed message and
 * maps its command string to an AuthenticationResult. All successful replies go through
 * HandleSuccessfulAuthentication, which stores the token, session id, user SID and server URLs
 * that later calls read. The permanent connection URL can also be fetched on its own, either from
 * the backend or from the redirect returned by ConnectionsServerUrl. AuthenticatorMessages
 * supplies the command strings and the descriptor list that the constructor registers with
 * MessageSerializer before any request is made.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ITokenStorage = Dalrotia.OE.WinCore.Interface.ITokenStorage;
using HttpRequestor = Dalrotia.OE.WinCore.HttpRequestor;

namespace Dalrotia.OE.Communicator
{
    /// <summary>
    /// Exported to MEF containers under IAuthenticator; one instance holds the authentication state
    /// of the current backend session.
    /// </summary>
    [Export(typeof(IAuthenticator))]
    public class Authenticator : IAuthenticator
    {
        #region fields

        /// <summary>
        /// Builds the payload of the SVC.MANIFEST.CHECK_UPDATE message sent after a successful
        /// anonymous registration.
        /// </summary>
        private readonly IManifestCheckUpdateMessagePayloadFactory manifestCheckUpdateMessagePayloadFactory;

        /// <summary>
        /// Set once in the constructor and sent as the user language with token logins and custom
        /// kit registrations; a later culture change is not picked up by this instance.
        /// </summary>
        private string language;
        /// <summary>
        /// The logger is created on first use, not at construction.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        #endregion

        #region ctor

        /// <summary>
        /// The connection is imported by the contract name "SecureConnection", while both token
        /// storages are created here rather than imported.
        /// </summary>
        [ImportingConstructor]
        public Authenticator([Import("SecureConnection", typeof(IMessageTarget))] IMessageTarget secureConnection,
            IManifestCheckUpdateMessagePayloadFactory manifestCheckUpdateMessagePayloadFactory)
        {
            SecureConnection = secureConnection;
            BackendTokenStorage = WinCore.FileTokenStorage.CreateBackendTokenStorage();
            CustomKitTokenStorage = WinCore.FileTokenStorage.CreateCustomKitTokenStorage();
            this.manifestCheckUpdateMessagePayloadFactory = manifestCheckUpdateMessagePayloadFactory;
            // Registers descriptors that map each command string to a message type. The response
            // handlers cast replies to Message<T> with `as`, so a reply of any other type becomes
            // null and is reported as UnknownResult.
            InitMessageDescriptors();
            InitLanguage();
        }

        #endregion

        #region public interface

        /// <summary>
        /// Raised with true after any successful authentication, and with false when the backend
        /// reports the stored backend token as invalid.
        /// </summary>
        public event EventHandler<CanUserAuthenticateChangedEventArgs> CanUserAuthenticateChanged;
        /// <summary>
        /// Invoked on success with the user SID and the profile name and picture URL, before
        /// CanUserAuthenticateChanged is raised.
        /// </summary>
        public Action<string, ProfileInfoData> OnAuthenticationSucceeded { get; set; }

        /// <summary>
        /// Holds the one-time custom kit token. It is deleted after a success, invalid-token or
        /// already-registered reply, but kept after other replies.
        /// </summary>
        internal ITokenStorage CustomKitTokenStorage { get; set; }

        /// <summary>
        /// Receives the token from every successful authentication; LoginWithToken reuses it, and
        /// it is deleted when the backend reports it invalid.
        /// </summary>
        internal ITokenStorage BackendTokenStorage { get; set; }

        /// <summary>
        /// Comes from the last success response. It is sent back with LoginWithToken only while the
        /// same user SID is logged in.
        /// </summary>
        public string SessionId { get; private set; }

        /// <summary>
        /// Set by success responses and by both permanent URL requests; cleared by
        /// ClearPermanentConnectionUrl.
        /// </summary>
        public string PermanentConnectionUrl { get; internal set; }

        /// <summary>
        /// Copied from success responses and read by RequestPermanentUrlFromConnectionServer. While
        /// it is null, that method fails with CommunicationError because the Uri constructor
        /// throws.
        /// </summary>
        public string ConnectionsServerUrl { get; internal set; }

        /// <summary>
        /// SID of the user whose last login succeeded. LoginWithToken compares it with the
        /// session's SID.
        /// </summary>
        public string AuthenticatedUserSid { get; set; }

        public IMessageTarget SecureConnection { get; set; }

        private void InitLanguage()
        {
            this.language = OeProductInfo.Instance.Culture.GetShortLanguageWithDash();
            logger.Value.Debug("Language used: " + this.language);
        }

        public bool HasPermanentConnectionUrl
        {
            // True for any non-empty string; the URL itself is not checked.
            get { return !string.IsNullOrEmpty(PermanentConnectionUrl); }
        }

        internal string GetUserToken()
        {
            // Reads only the backend token, never the custom kit token.
            return BackendTokenStorage.LoadToken();
        }

        #endregion

        #region message handling

        private void InitMessageDescriptors()
        {
            MessageSerializer.RegisterMessages(AuthenticatorMessages.MessageDescriptors);
        }

        /// <summary>
        /// Maps generic connection and server errors. Any other command, including an unexpected
        /// command from another flow, yields UnknownResult.
        /// </summary>
        private AuthenticationResult HandleCommunicationResult(string command)
        {
            switch (command)
            {
                case "CONN.FAILED":
                    return AuthenticationResult.CommunicationError;
                case "SERVER.INTERNAL_ERROR":
                case "SERVER.INVALID_REQUEST":
                    return AuthenticationResult.ServerError;
                default:
                    return AuthenticationResult.UnknownResult;
            }
        }

        /// <summary>
        /// Shared success path. It overwrites response.Result and copies every field as is, so a
        /// response without URLs, token or session id leaves those properties null and passes its
        /// null token to SaveToken. The callback runs before the event.
        /// </summary>
        private AuthenticationResult HandleSuccessfulAuthentication(AuthenticationResponse response, string userSid)
        {
            response.Result = AuthenticationResult.Success;
            PermanentConnectionUrl = response.PermanentConnectionURL;
            SetUserToken(response.Token);
            AuthenticatedUserSid = userSid;
            SessionId = response.SessionId;
            ConnectionsServerUrl = response.ConnectionsServerURL;
            this.OnAuthenticationSucceeded?.Invoke(userSid,
                new ProfileInfoData { FirstName = response.FirstName, LastName = response.LastName, PictureUrl = response.AvatarImageUrl });
            CanUserAuthenticateChanged.SafeInvoke(this, new CanUserAuthenticateChangedEventArgs(true));
            return response.Result;
        }

        #endregion

        /// <summary>
        /// HasPermanentConnectionUrl stays false until one of the permanent URL requests or a
        /// success response sets a new URL.
        /// </summary>
        public void ClearPermanentConnectionUrl()
        {
            PermanentConnectionUrl = null;
        }

        #region anonymous user

        /// <summary>
        /// Unlike the token logins, this method does not return early for an invalid session; only
        /// the manifest check after success is skipped for one.
        /// </summary>
        public AuthenticationResult CheckAnonymousUserRegistration(string token, Session session)
        {
            var passLoginAnonymousData = new RegisterDeviceAnonymousUserData(token);
            var passLoginAnonymousDataRequest =
                Message.CreateRequest<RegisterDeviceAnonymousUserData>("AUTH.REGISTER.DEVICE_ADTOK",
                    passLoginAnonymousData);
            var requestResult = this.SecureConnection.ExecuteRequest(passLoginAnonymousDataRequest, session);
            return HandleRegisterAnonymousUserResult(requestResult as Message<AuthenticationResponse>, session);
        }

        private AuthenticationResult HandleRegisterAnonymousUserResult(
            Message<AuthenticationResponse> requestResult, Session session)
        {
            if (requestResult == null)
            {
                return AuthenticationResult.UnknownResult;
            }

            // A success reply without a payload still counts as success, using a fresh
            // AuthenticationResponse whose token, session id and URLs are unset.
            var result = requestResult.Parameters ?? new AuthenticationResponse(AuthenticationResult.Success);
            switch (requestResult.Command)
            {
                case "AUTH.REGISTER.DEVICE_ADTOK.SUCCESS":
                    // Runs before the success state is stored. Any exception other than
                    // BackendAuthenticationException propagates from here, so the state is not
                    // stored.
                    SendCheckManifestUpdate(session);
                    return HandleSuccessfulAuthentication(result, session.UserSid);
                case "AUTH.REGISTER.DEVICE_ADTOK.ERROR":
                    return AuthenticationResult.AnonymousRegistrationError;
                default:
                    return HandleCommunicationResult(requestResult.Command);
            }
        }

        private void SendCheckManifestUpdate(Session session)
        {
            // Check update after new high quality profile settings were set in the backend and authenticationtoken 
            // was received. The update can be checked only with a valid backend session after manifest settings
            // update.
            if (!session.IsValid)
            {
                return;
            }

            var payload = this.manifestCheckUpdateMessagePayloadFactory.CreateUpdateMessagePayload(false);

            try {
                // Only sends the message; no reply is examined. A BackendAuthenticationException
                // is logged, and the registration still reports success.
                this.SecureConnection.SendMessage(Message.CreateRequest("SVC.MANIFEST.CHECK_UPDATE", payload), session);
            }
            catch (BackendAuthenticationException backendAuthEx)
            {
                logger.Value.Error(backendAuthEx, "Checking for available manifest udpate failed");
            }
        }

        #endregion

        #region default Launcher token

        /// <summary>
        /// Requires a valid session and a non-empty stored backend token; otherwise it returns
        /// UserNotLoggedIn without contacting the backend.
        /// </summary>
        public AuthenticationResult LoginWithToken(Session session)
        {
            if (!session.IsValid)
            {
                return AuthenticationResult.UserNotLoggedIn;
            }

            string token = GetUserToken();

            if (string.IsNullOrEmpty(token))
            {
                return AuthenticationResult.UserNotLoggedIn;
            }

            // When the session belongs to a different user, or no login has succeeded yet, the old
            // session id and SID are cleared so another user's session is not reused; the request
            // then carries a null SessionId.
            if (!session.UserSid.Equals(AuthenticatedUserSid))
            {
                SessionId = null;
                AuthenticatedUserSid = null;
            }

            // UserState is computed after the IsValid check above has passed, so the value sent
            // here is "1".
            var request = new LoginWithTokenData()
            {
                Token = token,
                UserLanguage = language,
                SessionId = SessionId,
                DeviceId = DeviceInformation.Instance.DeviceId,
                LauncherVersion = OeProductInfo.Instance.CurrentVersion.ToString(),
                UserState = session.IsValid ? "1" : "0" // 1 - active user must be logged-on as current Windows user
            };

            var loginWithTokenRequest =
                Message.CreateRequest<LoginWithTokenData>("AUTH.LOGIN.SID_TOK", request);
            var response = this.SecureConnection.ExecuteRequest(loginWithTokenRequest, session);
            AuthenticationResult result = HandleLoginWithTokenResponse(
                response as Message<AuthenticationResponse>,
                session.UserSid);
            // Only an unknown result is logged with details of the reply command, using the three
            // cases in LogUnknownResultError.
            if (result == AuthenticationResult.UnknownResult)
            {
                LogUnknownResultError(response);
            }

            // Called for every failure, but TrackLoginError sends an event only for
            // IncorrectToken.
            if (result != AuthenticationResult.Success)
            {
                TrackLoginError(result);
            }
            return result;
        }

        /// <summary>
        /// Distinguishes a missing reply, a reply without a command, and a reply with an unhandled
        /// command, so the log shows which case occurred.
        /// </summary>
        private void LogUnknownResultError(Message response)
        {
            string responseCommand;
            if (response == null)
            {
                responseCommand = "<response is null>";
            }
            else if (string.IsNullOrEmpty(response.Command))
            {
                responseCommand = "<response command is null or empty>";
            }
            else
            {
                responseCommand = "response is " + response.Command;
            }
            logger.Value.Error("LoginWithToken returns UnknownResult: {0}", responseCommand);
        }

        /// <summary>
        /// Fires the tracking event only for IncorrectToken; the asynchronous call is not awaited.
        /// </summary>
        private void TrackLoginError(AuthenticationResult loginResult)
        {
            if (loginResult != AuthenticationResult.IncorrectToken)
            {
                return;
            }
            var mixpanelData = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"LoginResult", loginResult.ToString()}
            };
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Login Error", mixpanelData);
        }

        /// <summary>
        /// Handles the SID_TOK replies. The payload is passed to the success path without a null
        /// check.
        /// </summary>
        private AuthenticationResult HandleLoginWithTokenResponse(
            Message<AuthenticationResponse> response, string userSid)
        {
            if (response == null)
            {
                return AuthenticationResult.UnknownResult;
            }

            string command = response.Command;
            AuthenticationResponse parameters = response.Parameters;
            switch (command)
            {
                case "AUTH.LOGIN.SID_TOK.SUCCESS":
                    return HandleSuccessfulAuthentication(parameters, userSid);
                case "AUTH.LOGIN.SID_TOK.INVALID_TOK":
                    // The event is raised before the token is deleted. After the deletion,
                    // HasToken returns true only if a custom kit token exists.
                    CanUserAuthenticateChanged.SafeInvoke(this, new CanUserAuthenticateChangedEventArgs(false));
                    BackendTokenStorage.DeleteToken();
                    return AuthenticationResult.IncorrectToken;
                default:
                    return HandleCommunicationResult(command);
            }
        }

        #endregion

        /// <summary>
        /// Checks the custom kit storage first and returns true as soon as either storage holds a
        /// non-empty token.
        /// </summary>
        public bool HasToken()
        {
            if (!string.IsNullOrEmpty(CustomKitTokenStorage.LoadToken()))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(GetUserToken()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends a request without a payload; a reply that is not a
        /// Message&lt;RequestPermanentUrlResponse&gt; gives UnknownResult.
        /// </summary>
        public AuthenticationResult RequestPermanentUrl(Session session)
        {
            var request = Message.CreateRequest("AUTH.REQUEST_PLAIN_URL");
            var response = this.SecureConnection.ExecuteRequest(request, session);
            return HandleRequestPermanentUrlResult(response as Message<RequestPermanentUrlResponse>);
        }

        /// <summary>
        /// Requests ConnectionsServerUrl with redirects turned off and takes the Location header of
        /// the redirect reply as the permanent URL.
        /// </summary>
        public AuthenticationResult RequestPermanentUrlFromConnectionServer()
        {
            //don't allow redirect for WinHttpRequest Object, only return the redirect response
            var poster = new HttpRequestor(true) { AllowAutoRedirect = false };
            try
            {
                var uri = new Uri(ConnectionsServerUrl);
                // A URI that is not secure is rejected by throwing, which the catch below turns
                // into CommunicationError.
                if (!uri.IsSecure())
                {
                    throw new Exception(string.Format("Connection URI {0} is not secure.", uri));
                }
                
                WebResponse webResponse = poster.GetWebResponse(uri);

                // The property is overwritten even when the header is absent, so a missing
                // Location header clears any earlier URL and yields CommunicationError.
                PermanentConnectionUrl = webResponse.Headers["Location"];
                logger.Value.Debug("RequestPermanentUrlFromConnectionServer PermanentConnectionUrl: " +
                                   PermanentConnectionUrl);

                return (PermanentConnectionUrl != null) ?
                        AuthenticationResult.Success : AuthenticationResult.CommunicationError;
            }
            catch (Exception ex)
            {
                // Any exception, including a null or malformed ConnectionsServerUrl, is logged at
                // debug level only and reported as CommunicationError.
                logger.Value.Debug("RequestPermanentUrlFromConnectionServer failed due to exeption: " + ex);
                return AuthenticationResult.CommunicationError;
            }
        }

        private AuthenticationResult HandleRequestPermanentUrlResult(Message<RequestPermanentUrlResponse> response)
        {
            if (response == null)
            {
                return AuthenticationResult.UnknownResult;
            }

            var permanentUrlResponse = response.Parameters;
            string responseCommand = response.Command;
            switch (responseCommand)
            {
                case "AUTH.REQUEST_PLAIN_URL.SUCCESS":
                    // On success the payload's URL is taken without a null check on the payload.
                    this.PermanentConnectionUrl = permanentUrlResponse.PermanentConnectionUrl;
                    return AuthenticationResult.Success;
                default:
                    return HandleCommunicationResult(response.Command);
            }
        }

        #region CustomKitToken
        /// <summary>
        /// Public entry point; it builds the registration data from device and product information.
        /// </summary>
        public AuthenticationResult LoginWithCustomKitToken(Session session)
        {
            return LoginWithCustomKitToken(session, null);
        }

        /// <summary>
        /// A supplied data object is sent as is, with its own token field, but a non-empty stored
        /// custom kit token is still required; without one, or with an invalid session, the result
        /// is CustomKitTokenNeeded.
        /// </summary>
        internal AuthenticationResult LoginWithCustomKitToken(Session session, LoginWithCustomKitTokenData loginWithCustomKitTokenData)
        {
            if (!session.IsValid)
            {
                return AuthenticationResult.CustomKitTokenNeeded;
            }

            string token = CustomKitTokenStorage.LoadToken();
            if (string.IsNullOrEmpty(token))
            {
                return AuthenticationResult.CustomKitTokenNeeded;
            }

            logger.Value.Debug("Custom Token login...");

            if (loginWithCustomKitTokenData == null)
            {
                var deviceName = DeviceInformation.Instance.DeviceName;
                var osVersion = Environment.OSVersion.Version.ToString();
                var productVersion = OeProductInfo.Instance.CurrentVersion.ToString();
                var deviceType = DeviceInformation.Instance.DeviceType;
                // The device id, name and type, the OS and product versions and the language are
                // collected at call time; the last two arguments are fixed strings.
                loginWithCustomKitTokenData = new LoginWithCustomKitTokenData(token, DeviceInformation.Instance.DeviceId,
                    deviceName, osVersion, productVersion, deviceType, language, "dalrotia", "WIN");
            }

            var request = Message.CreateRequest("AUTH.REGISTER.DEVICE_CKTOK", loginWithCustomKitTokenData);
            var response = this.SecureConnection.ExecuteRequest(request, session);
            return HandleLoginWithCustomKitTokenResponse(response as Message<AuthenticationResponse>, session.UserSid);
        }

        private AuthenticationResult HandleLoginWithCustomKitTokenResponse(Message<AuthenticationResponse> response, string userSid)
        {
            if (response == null)
            {
                return AuthenticationResult.UnknownResult;
            }

            // Each of the three definite replies deletes the custom kit token so it is used at
            // most once; any other reply keeps the token for a later attempt.
            switch (response.Command)
            {
                case "AUTH.REGISTER.DEVICE_CKTOK.SUCCESS":
                    // The tracking event fires before the token is deleted and before the success
                    // state is stored.
                    OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Login Success");
                    CustomKitTokenStorage.DeleteToken();
                    return HandleSuccessfulAuthentication(response.Parameters, userSid);
                case "AUTH.REGISTER.DEVICE_CKTOK.INVALID_TOK":
                    CustomKitTokenStorage.DeleteToken();
                    return AuthenticationResult.IncorrectToken;
                case "AUTH.REGISTER.DEVICE_CKTOK.ALREADY_REGISTERED":
                    CustomKitTokenStorage.DeleteToken();
                    return AuthenticationResult.DeviceAlreadyRegistered;
            }

            return HandleCommunicationResult(response.Command);
        }
        #endregion

        /// <summary>
        /// The only place that writes the backend token; it is called from
        /// HandleSuccessfulAuthentication.
        /// </summary>
        private void SetUserToken(string token)
        {
            BackendTokenStorage.SaveToken(token);
        }

        /// <summary>
        /// Disposes the injected connection when it implements IDisposable, which also affects any
        /// other holder of that connection; event subscribers are left as they are.
        /// </summary>
        public void Dispose()
        {
            var secureConnectionAsDisposable = this.SecureConnection as IDisposable;
            if (secureConnectionAsDisposable != null)
            {
                secureConnectionAsDisposable.Dispose();
            }
        }
    }

    /// <summary>
    /// Holds the command strings of the authentication protocol and the descriptor list that tells
    /// MessageSerializer which message type each command uses.
    /// </summary>
    internal class AuthenticatorMessages
    {
        #region commands

        /// <summary>
        /// This command is matched in HandleCommunicationResult but has no entry in the descriptor
        /// list below.
        /// </summary>
        public const string Msg_ConnFailed = "CONN.FAILED";

        #region CommunicationErrors
        
        public const string SERVER_INVALID_REQUEST = "SERVER.INVALID_REQUEST";
        public const string SERVER_INTERNAL_ERROR = "SERVER.INTERNAL_ERROR"; 
        #endregion

        #region login

        public const string AUTH_LOGIN_SID_TOK = "AUTH.LOGIN.SID_TOK";

        public const string AUTH_LOGIN_SID_TOK_SUCCESS = "AUTH.LOGIN.SID_TOK.SUCCESS";

        public const string AUTH_LOGIN_SID_TOK_INVALID_TOK = "AUTH.LOGIN.SID_TOK.INVALID_TOK";

        public const string AUTH_REGISTER_DEVICE_CKTOK = "AUTH.REGISTER.DEVICE_CKTOK";

        public const string AUTH_REGISTER_DEVICE_CKTOK_SUCCESS = "AUTH.REGISTER.DEVICE_CKTOK.SUCCESS";

        public const string AUTH_REGISTER_DEVICE_CKTOK_INVALID_TOK = "AUTH.REGISTER.DEVICE_CKTOK.INVALID_TOK";

        public const string AUTH_REGISTER_DEVICE_CKTOK_ALREADY_REGISTERED = "AUTH.REGISTER.DEVICE_CKTOK.ALREADY_REGISTERED";

        public const string AUTH_REGISTER_DEVICE_ADTOK = "AUTH.REGISTER.DEVICE_ADTOK";

        public const string AUTH_REGISTER_DEVICE_ADTOK_SUCCESS = "AUTH.REGISTER.DEVICE_ADTOK.SUCCESS";

        public const string AUTH_REGISTER_DEVICE_ADTOK_ERROR = "AUTH.REGISTER.DEVICE_ADTOK.ERROR";

        public const string AUTH_REQUEST_PLAIN_URL = "AUTH.REQUEST_PLAIN_URL";

        public const string AUTH_REQUEST_PLAIN_URL_SUCCESS = "AUTH.REQUEST_PLAIN_URL.SUCCESS";

        /// <summary>
        /// Registered with a UserStatusChangeData payload alongside the authentication commands.
        /// </summary>
        public const string USER_STATUS_CHANGE = "USER.STATUS.CHANGE";

        #endregion

        #endregion

        #region message distpatcher

        /// <summary>
        /// Built on first read of MessageDescriptors and then reused.
        /// </summary>
        static List<MessageDescriptor> messageDescriptors;

        /// <summary>
        /// Returns the same list instance on every read after the first, so changes made by a
        /// caller are visible to later readers.
        /// </summary>
        public static List<MessageDescriptor> MessageDescriptors
        {
            get
            {
                if (messageDescriptors == null)
                {
                    // The two server error commands have no payload type, and
                    // AUTH.REQUEST_PLAIN_URL uses the plain Message type because it is sent
                    // without parameters.
                    messageDescriptors = new List<MessageDescriptor>()
                    {
                        new MessageDescriptor(SERVER_INVALID_REQUEST, null),
                        new MessageDescriptor(SERVER_INTERNAL_ERROR, null),
                        new MessageDescriptor(AUTH_LOGIN_SID_TOK, typeof (Message<LoginWithTokenData>)),
                        new MessageDescriptor(AUTH_LOGIN_SID_TOK_SUCCESS, typeof (Message<AuthenticationResponse>)),
                        new MessageDescriptor(AUTH_LOGIN_SID_TOK_INVALID_TOK, typeof (Message<AuthenticationResponse>)),
                        new MessageDescriptor(AUTH_REGISTER_DEVICE_CKTOK, typeof (Message<LoginWithCustomKitTokenData>)),
                        new MessageDescriptor(AUTH_REGISTER_DEVICE_CKTOK_SUCCESS,
                            typeof (Message<AuthenticationResponse>)),
                        new MessageDescriptor(AUTH_REGISTER_DEVICE_CKTOK_INVALID_TOK,
                            typeof (Message<AuthenticationResponse>)),
                        new MessageDescriptor(AUTH_REGISTER_DEVICE_CKTOK_ALREADY_REGISTERED,
                            typeof (Message<AuthenticationResponse>)),
                        new MessageDescriptor(AUTH_REGISTER_DEVICE_ADTOK,
                            typeof (Message<RegisterDeviceAnonymousUserData>)),
                        new MessageDescriptor(AUTH_REGISTER_DEVICE_ADTOK_SUCCESS,
                            typeof (Message<AuthenticationResponse>)),
                        new MessageDescriptor(AUTH_REGISTER_DEVICE_ADTOK_ERROR, typeof (Message<AuthenticationResponse>)),
                        new MessageDescriptor(AUTH_REQUEST_PLAIN_URL, typeof(Message)),
                        new MessageDescriptor(AUTH_REQUEST_PLAIN_URL_SUCCESS, 
                            typeof(Message<RequestPermanentUrlResponse>)),
                        new MessageDescriptor(USER_STATUS_CHANGE, typeof (Message<UserStatusChangeData>))
                    };
                }
                return messageDescriptors;
            }
        }

        #endregion
    }
}
