/*
 * Acts as the client for the backend's JSON API. A lazily built shared instance wires one
 * RestClient to a ComposedAuthenticator that tries a custom kit token, then a
 * LocalStorageAuthenticator, then a new anonymous user, each on its own RestClient with its own
 * credentials. Public methods build RestRequests and send them through one of two SendRequestAsync
 * overloads, which log and require a 200 reply. The replies are mapped to model types, and the
 * device id used in queries is read from the payload of the current JWT.
 */
namespace Dalrotia.Connect.Installer.REST
{
    using System.Linq;
    using System.Threading.Tasks;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.Connect.Installer.Deployment;
    using Dalrotia.Connect.Installer.REST.Authentication;
    using Dalrotia.Connect.Installer.REST.Models;
    using Dalrotia.Connect.Installer.Security;
    using RestSharp;
    using RestSharp.Authenticators;

    public class BackendApi : IBackendApi
    {
        /// <summary>
        /// Supplies the JWT whose payload yields the device id; in Instance it is the same object
        /// as the client's authenticator.
        /// </summary>
        private readonly IJsonWebTokenProvider jsonWebTokenProvider;
        private readonly IRestClient restClient;

        private static BackendApi instance;

        /// <summary>
        /// Built on first access and reused afterwards; every candidate authenticator uses
        /// Configuration.Current.BackendUri as read at that moment.
        /// </summary>
        public static BackendApi Instance
        {
            get
            {
                if (instance == null)
                {
                    var client = new RestClient(Configuration.Current.BackendUri);
                    // The array order is the fallback order: the kit token first, then
                    // LocalStorageAuthenticator, and the anonymous user last. The storage passed
                    // here receives whichever token wins.
                    var authenticator = new ComposedAuthenticator(
                        new Authenticator[]
                        {
                            CreateCustomKitTokenAuthenticator(), CreateLocalStorageAuthenticator(),
                            CreateAnonymousUserAuthenticator()
                        },
                        new OAuthTokenStorage(new ElevatedAppProperties(AuthorizationContext.Instance)));
                    // Attaching the authenticator makes RestSharp run it for every request sent
                    // through this client.
                    client.Authenticator = authenticator;
                    instance = new BackendApi(authenticator, client);
                }

                return instance;
            }
        }

        /// <summary>
        /// Its client carries HTTP Basic credentials, so the kit authenticator's "/v2/oauth" call
        /// goes out with the client login rather than through the composed authenticator.
        /// </summary>
        private static CustomKitTokenAuthenticator CreateCustomKitTokenAuthenticator()
        {
            var appClientCredentials = new HttpBasicAuthenticator("dalrotia/launcher",
                "CLIENT_SECRET_PLACEHOLDER");
            var customKitJwtAuthenticator = new CustomKitTokenAuthenticator(
                new RestClient(Configuration.Current.BackendUri) {Authenticator = appClientCredentials},
                Package.PackageInfo.Current.Token,
                OsInfo.PlatformUUID40Characters);
            return customKitJwtAuthenticator;
        }

        /// <summary>
        /// Builds a two-level chain. The anonymous user authenticator's client is authorised by a
        /// TemporaryTokenAuthenticator, whose own client sends Basic credentials through
        /// ClientSecretAuthenticator. Creating the user and device and the final token request
        /// therefore all carry a client_credentials token.
        /// </summary>
        private static AnonymousUserAuthenticator CreateAnonymousUserAuthenticator()
        {
            var temporaryTokenAuthenticator = new TemporaryTokenAuthenticator(
                new RestClient(Configuration.Current.BackendUri) {Authenticator = new ClientSecretAuthenticator()});
            var newOAuthUserAuthenticator =
                new AnonymousUserAuthenticator(new RestClient(Configuration.Current.BackendUri)
                {Authenticator = temporaryTokenAuthenticator});
            return newOAuthUserAuthenticator;
        }

        /// <summary>
        /// Creates its own OAuthTokenStorage; like the composed authenticator's storage, it uses
        /// the "token" key with ElevatedAppProperties over AuthorizationContext.Instance.
        /// </summary>
        private static LocalStorageAuthenticator CreateLocalStorageAuthenticator()
        {
            var restClient = new RestClient(Configuration.Current.BackendUri)
                {Authenticator = new ClientSecretAuthenticator()};
            var authenticator =
                new LocalStorageAuthenticator(new OAuthTokenStorage(new ElevatedAppProperties(AuthorizationContext.Instance)), restClient);
            return authenticator;
        }

        public BackendApi(IJsonWebTokenProvider jsonWebTokenProvider, IRestClient restClient)
        {
            this.restClient = restClient;
            this.jsonWebTokenProvider = jsonWebTokenProvider;
        }

        /// <summary>
        /// Matches the app instance by service id and the current device's id, and the reply must
        /// hold exactly one item. For example, zero matches throws "Expected 1 , but got 0
        /// results", and a reply with no data list prints an empty count.
        /// </summary>
        public async Task<Resource<AppInstance>> GetAppInstanceByServiceIdAsync(string serviceId)
        {
            var deviceId = await GetCurrentDeviceIdAsync();

            var request =
                new RestRequest(
                    $"{"/v2/app-instances"}?filter[app.service]={serviceId}&filter[device]={deviceId}");
            var response = await SendRequestAsync<CollectionResourceDocument<AppInstance>>(request);
            EnsureSuccess(response);
            if (response?.Data?.Data?.Count() != 1)
            {
                throw new System.Exception(
                    $"Got invalid response from backend. Expected 1 , but got {response?.Data?.Data?.Count()} results");
            }

            return response.Data.Data.First();
        }

        /// <summary>
        /// Decodes the JWT from the provider and returns its "did" claim; with the composed
        /// authenticator this may first run the authenticator fallback.
        /// </summary>
        public async Task<string> GetCurrentDeviceIdAsync()
        {
            var jwt = await jsonWebTokenProvider.GetJsonWebTokenAsync();

            return jwt.GetPayloadAs<JwtPayloadData>().DeviceId;
        }

        public async Task UpdateDeviceAsync(SingleResourceDocument<Device> device)
        {
            await UpdateAsync(device, "/v2/devices");
        }

        /// <summary>
        /// Appends the resource's own Data.Id to the path, so for "/v2/devices" and id 7 the PUT
        /// goes to "/v2/devices/7".
        /// </summary>
        public async Task UpdateAsync<T>(SingleResourceDocument<T> resource, string path)
        {
            await RequestAsync(resource, path, Method.PUT);
        }

        /// <summary>
        /// Sends no body, and the reply content is ignored once the status check passes.
        /// </summary>
        public async Task DeleteAsync(string path, string resourceId)
        {
            var request = new RestRequest($"{path}/{resourceId}", Method.DELETE)
                {RequestFormat = DataFormat.Json};

            await SendRequestAsync(request);
        }

        /// <summary>
        /// Serialises the body from T in JSON format and parses the raw reply content into T2 with
        /// SimpleJson. T2 can therefore differ from the posted type, as with OAuthRequestData sent
        /// and OAuthToken returned.
        /// </summary>
        public async Task<T2> CreateAsync<T, T2>(T resource, string path)
        {
            var request = new RestRequest(path, Method.POST) {RequestFormat = DataFormat.Json};
            request.AddBody(resource);

            var response = await SendRequestAsync(request);
            return SimpleJson.DeserializeObject<T2>(response.Content);
        }

        private async Task RequestAsync<T>(SingleResourceDocument<T> resource, string path, Method method)
        {
            var request = new RestRequest($"{path}/{resource.Data.Id}", method) {RequestFormat = DataFormat.Json};
            request.AddBody(resource);

            await SendRequestAsync(request);
        }

        /// <summary>
        /// Goes out on the main client, so the composed authenticator adds the current Bearer
        /// token. The client id is the lower-cased text of app; for example, "Foo" becomes "foo".
        /// </summary>
        public async Task<OAuthToken> GetTokenForAppAsync(AppPrototype app)
        {
            return await CreateAsync<OAuthRequestData, OAuthToken>(new OAuthRequestData
                {
                    ClientId = app.ToString().ToLower(),
                    GrantType = "client_token"
                },
                "/v2/oauth");
        }

        /// <summary>
        /// Returns null when the reply holds no document data; non-200 replies still throw inside
        /// SendRequestAsync.
        /// </summary>
        public async Task<Resource<T>> GetAsync<T>(string path, string resourceId)
        {
            var request = new RestRequest
            {
                Resource = $"{path}/{resourceId}",
                Method = Method.GET
            };

            var response = await SendRequestAsync<SingleResourceDocument<T>>(request);
            return response.Data?.Data;
        }

        /// <summary>
        /// Logs the method, full URI and any request body before sending, and the status and
        /// content after. A failed check is logged as a warning and the same exception is rethrown.
        /// </summary>
        private async Task<IRestResponse> SendRequestAsync(RestRequest request)
        {
            Logger.Instance.Debug(
                $"Send request: {request.Method} {restClient.BuildUri(request)} {request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody)?.Value}");
            var response = await restClient.ExecuteTaskAsync(request);
            Logger.Instance.Debug($"Received response: {response.StatusCode} {response.Content}");

            try
            {
                EnsureSuccess(response);
                return response;
            }
            catch (System.Exception e)
            {
                Logger.Instance.Warn(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Works like the untyped overload, but RestSharp also deserialises the content into T.
        /// </summary>
        private async Task<IRestResponse<T>> SendRequestAsync<T>(RestRequest request)
        {
            Logger.Instance.Debug(
                $"Send request: {request.Method} {restClient.BuildUri(request)} {request.Parameters.FirstOrDefault(p => p.Type == ParameterType.RequestBody)?.Value}");
            var response = await restClient.ExecuteTaskAsync<T>(request);
            Logger.Instance.Debug($"Received response: {response.StatusCode} {response.Content}");

            try
            {
                EnsureSuccess(response);
                return response;
            }
            catch (System.Exception e)
            {
                Logger.Instance.Warn(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Checks in the same order as Authenticator.EnsureSuccess but does not parse an error
        /// body. Only status 200 passes, so a 201 reply also throws, for example "Request POST
        /// /v2/devices failed. StatusCode: Created".
        /// </summary>
        private void EnsureSuccess(IRestResponse response)
        {
            var contextMessage = $"Request {response.Request?.Method} {response.Request?.Resource} failed.";
            if (response.ErrorException != null)
            {
                throw new System.Exception($"{contextMessage} ErrorMessage: '{response.ErrorMessage}'",
                    response.ErrorException);
            }

            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                throw new System.Exception($"{contextMessage} ResponseStatus: {response.ResponseStatus}");
            }

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception($"{contextMessage} StatusCode: {response.StatusCode}");
            }
        }
    }
}
