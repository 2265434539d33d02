/*
 * Turns OAuth state changes into Login and Logout app events for the Launcher service. It keeps
 * the last known access token, seeded from the token provider. It reports only when the anonymous
 * flag in the JWT payload flips, or when an unauthenticated change carries errors with status 401.
 * Login reasons separate a custom kit token sign-in from a user sign-in, and logout reasons come
 * from the unauthorized error storage.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using Dalrotia.Acp.Common;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IOauthFlowInterceptor))]
    public class OAuthAarrrEventTracker : IOauthFlowInterceptor
    {
        private const string Login = "Login";
        private const string Logout = "Logout";

        private readonly IAppEventsSender appEventsSender;
        private readonly IUnauthorizedErrorStorage unauthorizedErrorStorage;
        private string currentAccessToken;
        /// <summary>
        /// Taken from the token provider at construction and consumed by the first reported login,
        /// so only that login is credited to the custom kit token.
        /// </summary>
        private string customKitToken;

        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public OAuthAarrrEventTracker(ITokenProvider tokenProvider, IAppEventsSender appEventsSender,
            IUnauthorizedErrorStorage unauthorizedErrorStorage)
        {
            this.appEventsSender = appEventsSender;
            this.unauthorizedErrorStorage = unauthorizedErrorStorage;
            currentAccessToken = tokenProvider.OauthAccessToken;
            customKitToken = tokenProvider.CustomKitToken;
        }

        /// <summary>
        /// A null argument is ignored. An unauthenticated change with no errors, or with a status
        /// other than 401, sends nothing.
        /// </summary>
        public void AuthenticationChanging(AcpOAuthEventArgs acpOAuthEventArgs)
        {
            if (acpOAuthEventArgs == null)
                return;

            if (acpOAuthEventArgs.IsAuthenticated)
            {
                ProcessOauthToken(acpOAuthEventArgs);
                return;
            }

            if (acpOAuthEventArgs.Errors != null && acpOAuthEventArgs.Errors.Any()
                && acpOAuthEventArgs.StatusCode == HttpStatusCode.Unauthorized)
                SendAppEvent(Logout, GetFirstErrorReason(acpOAuthEventArgs));
        }

        /// <summary>
        /// Example: a first error with title Invalid and detail Expired gives "Invalid: Expired". A
        /// null title or detail is concatenated as empty.
        /// </summary>
        private string GetFirstErrorReason(AcpOAuthEventArgs acpOAuthEventArgs)
        {
            Error firstError = acpOAuthEventArgs.Errors.First();
            return firstError.Title + ": " + firstError.Detail;
        }

        /// <summary>
        /// An unparseable new token is ignored and leaves the stored token unchanged. The previous
        /// token is parsed before it is replaced. With no usable previous token, only a
        /// non-anonymous new token counts as a login. After that, anonymous to registered sends
        /// Login, registered to anonymous sends Logout, and an unchanged anonymous flag sends
        /// nothing.
        /// </summary>
        private void ProcessOauthToken(AcpOAuthEventArgs acpOAuthEventArgs)
        {
            string newAccessToken = acpOAuthEventArgs.AcpOAuthToken.AccessToken;
            JsonWebToken<JwtPayloadData> newJsonWebToken = GetJsonWebTokenFromToken(newAccessToken);
            if (newJsonWebToken == null)
                return;

            JsonWebToken<JwtPayloadData> current = GetJsonWebTokenFromToken(currentAccessToken);

            currentAccessToken = newAccessToken;

            if (current == null)
            {
                if (!newJsonWebToken.Payload.Anonymous)
                    SendAppEvent(Login, GetLoginReason());
                return;
            }

            if (current.Payload.Anonymous != newJsonWebToken.Payload.Anonymous)
            {
                if (newJsonWebToken.Payload.Anonymous)
                    SendAppEvent(Logout, GetLogoutReason());
                else
                    SendAppEvent(Login, GetLoginReason());
            }
        }

        /// <summary>
        /// The parameters are serialized with ServiceStack into JSON whose keys come from the
        /// DataMember names, version and reason.
        /// </summary>
        private void SendAppEvent(string eventName, string errorReason)
        {
            var appEvent = new AppEvents
            {
                EventType = "FeatureUsed",
                Name = eventName,
                Service = "Launcher",
                Parameters =
                    new JsonObjectWrapper(JsonSerializer.SerializeToString(new AuthenticationParameters
                    {
                        Version = OeProductInfo.Instance.CurrentVersion.ToString(),
                        Reason = errorReason
                    }))
            };
            appEventsSender.SendEvent(appEvent);
        }

        private string GetLoginReason()
        {
            string reason = string.IsNullOrEmpty(customKitToken) ? "User" : "CustomKitToken";
            customKitToken = null;
            return reason;
        }

        /// <summary>
        /// Reads the stored error and then clears it, so each recorded error is reported at most
        /// once; Unknown is used when none is stored.
        /// </summary>
        private string GetLogoutReason()
        {
            string lastError = unauthorizedErrorStorage.LastError;
            unauthorizedErrorStorage.Clear();
            if (!string.IsNullOrEmpty(lastError))
                return lastError;
            return "Unknown";
        }

        /// <summary>
        /// Returns null for a null or empty token, and for one whose parse throws
        /// ArgumentException, which is logged as a warning; other exceptions propagate.
        /// </summary>
        private JsonWebToken<JwtPayloadData> GetJsonWebTokenFromToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return null;
            try
            {
                return new JsonWebToken<JwtPayloadData>(token);
            }
            catch (System.ArgumentException e)
            {
                logger.Value.Warn("Could not create JSON token. " + e);
            }
            return null;
        }

        [DataContract]
        public class AuthenticationParameters
        {
            [DataMember(Name = "version")]
            public string Version { get; set; }

            [DataMember(Name = "reason")]
            public string Reason { get; set; }
        }
    }
}
