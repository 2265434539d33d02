/*
 * Obtains a token for a new anonymous user. It first posts a user record and a device record,
 * built from local system information, to the backend. It then requests an OAuth token through the
 * inherited flow. The two posts run in parallel and are awaited together before the token request
 * starts.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Threading.Tasks;
    using Extensions;
    using Models;
    using RestSharp;

    public class AnonymousUserAuthenticator : OAuthAuthenticator
    {
        private readonly IRestClient restClient;

        public AnonymousUserAuthenticator(IRestClient restClient) : base(restClient)
        {
            this.restClient = restClient;
        }

        /// <summary>
        /// Both create calls go out on the client passed in, so they carry whatever authenticator
        /// that client holds; in BackendApi that is a TemporaryTokenAuthenticator. Task.WaitAll
        /// blocks for at most 20 seconds, and the token request follows once both posts finish or
        /// that time passes.
        /// </summary>
        protected override Task<OAuthToken> AuthenticateAsync()
        {
            var api = new BackendApi(null, restClient);
            var createUserTask = api.CreateAsync<User, User>(CreateUser(), "/v2/users");
            var createDeviceTask = api.CreateAsync<Device, Device>(CreateDevice(), "/v2/devices");
            Task.WaitAll(new Task[] {createUserTask, createDeviceTask}, System.TimeSpan.FromSeconds(20));
            return base.AuthenticateAsync();
        }

        /// <summary>
        /// Uses the 40-character platform UUID as the hardware id and reads the computer name,
        /// model and OS version from OsInfo; the OS and brand are fixed strings.
        /// </summary>
        private Device CreateDevice()
        {
            return new Device
            {
                HardwareId = OsInfo.PlatformUUID40Characters,
                OS = "osx",
                Brand = "Apple",
                Name = OsInfo.ComputerName,
                Model = OsInfo.MarketingModel,
                Others = new DeviceOthers
                {
                    OsVersion = OsInfo.OsVersion.ToString()
                }
            };
        }

        /// <summary>
        /// The language comes from the current thread's UI culture through the
        /// GetShortLanguageWithDash extension.
        /// </summary>
        private User CreateUser()
        {
            return new User {Language = Thread.CurrentThread.CurrentUICulture.GetShortLanguageWithDash()};
        }

        /// <summary>
        /// Sets no code and no hardware id, unlike the custom kit request.
        /// </summary>
        protected override OAuthRequestData GetOAuthRequestData()
        {
            return new OAuthRequestData
            {
                ClientId = "launcher",
                GrantType = "authorization_code"
            };
        }
    }
}
