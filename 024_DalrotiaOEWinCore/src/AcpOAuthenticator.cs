/*
 * Runs the OAuth exchanges with the backend and reports every outcome, success or failure, through
 * the single AuthenticationFinished event. Each public method posts to "/v2/oauth" and subscribes
 * one handler to the repository's Received event. Every handler unsubscribes itself first, then
 * either raises the event or sends the next request with its successor subscribed. The full login
 * chains a client-credentials temporary token, user creation, device creation and an
 * authorization-code grant; the custom-kit login exchanges the kit token and then updates the
 * device. Because the handlers and temporaryAuthToken are shared, flows must not overlap, and a
 * timeout or server repeat query clears both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.AcpResourceFactories;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

using Message = Dalrotia.Acp.Messages.Message;
namespace Dalrotia.OE.WinCore
{
	[Export(typeof(IAcpAuthenticator))]
	public class AcpOAuthenticator : IAcpAuthenticator
	{
		private readonly ISessionManager sessionManager;
		private readonly IBackendRepository backendRepository;
		private readonly IExperimentHelper experimentHelper;
		/// <summary>
		/// Token from the first step of a multi-step flow, used as the bearer for its later steps;
		/// set to null at the start of every flow and on timeout or repeat query.
		/// </summary>
		private AcpOAuthToken temporaryAuthToken;
		private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

		[ImportingConstructor]
		public AcpOAuthenticator(IBackendRepository backendRepository, ISessionManager sessionManager, IExperimentHelper experimentHelper)
		{
			this.sessionManager = sessionManager;
			this.backendRepository = backendRepository;
			// These two subscriptions stay for the object's lifetime, unlike the per-request
			// Received handlers that each flow adds and removes.
			this.backendRepository.ServerRepeatQueryReceived += OnServerRepeatQueryReceived;
			this.backendRepository.Timeout += OnTimeout;
			this.experimentHelper = experimentHelper;
		}

		public void AuthenticateAsync(string partnerId)
		{
			logger.Value.Debug("Authentication started...");
			temporaryAuthToken = null;
			var fixedOauthContent = new AcpOAuthRequest
			{
				GrantType = "client_credentials",
				ClientId = "launcher"
			};
			// First step of the full login; OnTempTokenReceived continues the chain with user and
			// device creation.
			backendRepository.Received += OnTempTokenReceived;
			backendRepository.Create("/v2/oauth", fixedOauthContent, CreateBasicClientCredentials(partnerId));
		}

		public void RefreshAuthenticationAsync(string partnerId, string refreshToken)
		{
			logger.Value.Debug("Refresh current token started...");
			temporaryAuthToken = null;
			var fixedOauthContent = new AcpOAuthRequest
			{
				GrantType = "refresh_token",
				RefreshToken = refreshToken,
				ClientId = "launcher"
			};
			// The refreshed token is reported directly by OnRefreshTokenReceived with no further
			// requests.
			backendRepository.Received += OnRefreshTokenReceived;
			backendRepository.Create("/v2/oauth", fixedOauthContent, CreateBasicClientCredentials(partnerId));
        }

        public void AuthenticateWithCustomKitTokenAsync(string partnerId, string customKitToken)
        {
            logger.Value.Debug("Authenticate with custom kit token...");
            temporaryAuthToken = null;
            // This handler then updates the device record with the returned token before reporting
            // success.
            backendRepository.Received += OnTokenReceivedForCustomKitToken;
            backendRepository.Create("/v2/oauth", CreateCustomKitRequest(customKitToken), CreateBasicClientCredentials(partnerId));
        }

        public void AuthenticateWithCustomKitAndPermanentTokenAsync(string customKitToken, string permanentToken)
        {
            logger.Value.Debug("Refresh authentication with custom kit and permanent token...");
            temporaryAuthToken = null;
            // Reuses OnRefreshTokenReceived, so this flow finishes like a refresh; it is
            // authorized with the permanent token as bearer instead of Basic client credentials.
            backendRepository.Received += OnRefreshTokenReceived;
            backendRepository.Create("/v2/oauth", CreateCustomKitRequest(customKitToken), "Bearer " + permanentToken);
        }

        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            temporaryAuthToken = null;
            // Any step of any flow could be pending, so every handler is detached; the event gets
            // a null message because no response exists.
            RemoveAllPossibleEventHandlers();
            InvokeAuthenticatedWithTextError("Authentication failed. Response time out (1min) reached", null);
        }

        private void OnServerRepeatQueryReceived(object sender, EventArgs eventArgs)
        {
            temporaryAuthToken = null;
            RemoveAllPossibleEventHandlers();
            InvokeAuthenticatedWithTextError("Authentication stopped. Server repeat query received", null);
        }

		private AcpOAuthRequest CreateCustomKitRequest(string customKitToken)
		{
			// HardwareId is taken from DeviceInformation, so this request body differs from the
			// others by carrying both the kit token as code and the device id.
			return new AcpOAuthRequest
			{
				GrantType = "cktok_login",
				Code = customKitToken,
				ClientId = "launcher",
                HardwareId = DeviceInformation.Instance.DeviceId
			};
		}

		private string CreateBasicClientCredentials(string partnerId)
		{
			// Joins the partner id, "/launcher:" and the fixed secret literal in the HTTP Basic
			// user:password form, then UTF-8 encodes and Base64 encodes the result behind "Basic
			// ".
			var credentials = partnerId + "/" + "launcher" + ":" + "<client-secret>";
			return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
		}

		/// <summary>
		/// Last step of the full login: reports the token from the authorization_code grant, not
		/// the temporary token.
		/// </summary>
		private void OnAccessTokenReceived(object sender, BackendRepositoryEventArgs args)
		{
			backendRepository.Received -= OnAccessTokenReceived;

			OauthError oauthError;
			// An OAuth error body takes precedence over token parsing, so its title and
			// description reach subscribers unchanged.
			if (TryGetOauthError(args.Message, out oauthError))
			{
				InvokeAuthenticatedWithOAuthError(oauthError, args.Message);
				return;
			}

			AcpOAuthToken acpOAuthToken = GetTokenFromAcpMessage(args.Message);
			// The null-conditional covers a payload that deserializes to null as well as one with
			// an empty access token.
			if (string.IsNullOrEmpty(acpOAuthToken?.AccessToken))
			{
				InvokeAuthenticatedWithTextError("Access token could not be extracted from authentication response", args.Message);
				return;
			}

			logger.Value.Debug("Authentication successful.");
			AuthenticationFinished.SafeInvoke(this, new AcpOAuthEventArgs(acpOAuthToken));
		}

		private void OnRefreshTokenReceived(object sender, BackendRepositoryEventArgs args)
		{
			backendRepository.Received -= OnRefreshTokenReceived;

			OauthError oauthError;
			if (TryGetOauthError(args.Message, out oauthError))
			{
				InvokeAuthenticatedWithOAuthError(oauthError, args.Message);
				return;
			}

			AcpOAuthToken acpOAuthToken = GetTokenFromAcpMessage(args.Message);
			if (string.IsNullOrEmpty(acpOAuthToken?.AccessToken))
			{
				InvokeAuthenticatedWithTextError("Access token could not be extracted from refresh authentication response", args.Message);
				return;
			}

			logger.Value.Debug("Refresh authentication successful.");
			AuthenticationFinished.SafeInvoke(this, new AcpOAuthEventArgs(acpOAuthToken));
		}

		private void OnTokenReceivedForCustomKitToken(object sender, BackendRepositoryEventArgs args)
		{
			backendRepository.Received -= OnTokenReceivedForCustomKitToken;
			AcpOAuthToken acpOAuthToken = GetTokenFromAcpMessage(args.Message);
			if (string.IsNullOrEmpty(acpOAuthToken?.AccessToken))
			{
				InvokeAuthenticatedWithTextError("Access token could not be extracted from custom kit authentication response", args.Message);
				return;
			}
			// Stored so the device update can be authorized with it and the same token reported
			// once the update succeeds.
			temporaryAuthToken = acpOAuthToken;
			logger.Value.Debug("Received oauth token for custom kit token successfully.");

			SingleResourceDocument<Device> devicePayload = CreateDevicesPayload();
			// The device id is read from the access token's JWT payload, so the update targets the
			// device that token belongs to.
			devicePayload.Data.Id = GetDeviceIdFromToken(acpOAuthToken.AccessToken);
			backendRepository.Received += OnDeviceUpdateReceived;
			backendRepository.Update("/v2/devices", devicePayload, temporaryAuthToken.GetTokenAsBearer());
		}

		private void OnDeviceUpdateReceived(object sender, BackendRepositoryEventArgs args)
		{
			backendRepository.Received -= OnDeviceUpdateReceived;

			if (IsResponseValid<Device>(args.Message) == false)
			{
				InvokeAuthenticatedWithTextError("Device update response is not valid", args.Message);
				return;
			}
			logger.Value.Debug("Device successful updated.");

			// The custom-kit flow ends by reporting the token from the kit exchange held in
			// temporaryAuthToken.
			AuthenticationFinished.SafeInvoke(this, new AcpOAuthEventArgs(temporaryAuthToken));
		}

		private void OnTempTokenReceived(object sender, BackendRepositoryEventArgs args)
		{
			backendRepository.Received -= OnTempTokenReceived;

			OauthError oauthError;
			if (TryGetOauthError(args.Message, out oauthError))
			{
				InvokeAuthenticatedWithOAuthError(oauthError, args.Message);
				return;
			}

			AcpOAuthToken acpOAuthToken = GetTokenFromAcpMessage(args.Message);
			if (string.IsNullOrEmpty(acpOAuthToken?.AccessToken))
			{
				InvokeAuthenticatedWithTextError("Temporary token could not be extracted from authentication response", args.Message);
				return;
			}

			// Kept for the user, device and authorization_code steps, which all use it as their
			// bearer.
			temporaryAuthToken = acpOAuthToken;

			logger.Value.Debug("Temporary authentication successful.");

			backendRepository.Received += OnCreateNewUserReceived;
			backendRepository.Create("/v2/users", CreateUsersPayload(), acpOAuthToken.GetTokenAsBearer());
		}

		private void OnCreateNewUserReceived(object sender, BackendRepositoryEventArgs args)
		{
			backendRepository.Received -= OnCreateNewUserReceived;

			if (IsResponseValid<User>(args.Message) == false)
			{
				InvokeAuthenticatedWithTextError("User response is not valid", args.Message);
				return;
			}

			logger.Value.Debug("Create user successful.");

			backendRepository.Received += OnCreateNewDeviceReceived;
			// Device creation needs the user created just before; it uses the same temporary
			// token.
			backendRepository.Create("/v2/devices", CreateDevicesPayload(), temporaryAuthToken.GetTokenAsBearer());
		}

		private void OnCreateNewDeviceReceived(object sender, BackendRepositoryEventArgs args)
		{
			backendRepository.Received -= OnCreateNewDeviceReceived;

			if (IsResponseValid<Device>(args.Message) == false)
			{
				InvokeAuthenticatedWithTextError("Device response is not valid", args.Message);
				return;
			}

			logger.Value.Debug("Create device successful.");

			backendRepository.Received += OnAccessTokenReceived;

			// The authorization_code request sends no code; the temporary bearer token authorizes
			// it.
			AcpOAuthRequest authorizationRequest = new AcpOAuthRequest
			{
				GrantType = "authorization_code",
				ClientId = "launcher"
			};

			backendRepository.Create("/v2/oauth", authorizationRequest, temporaryAuthToken.GetTokenAsBearer());
		}

		private AcpOAuthToken GetTokenFromAcpMessage(Message message)
		{
			// Only a string payload is deserialized; the permanent-connection URL comes from a
			// response header, not from the JSON body.
			var acpOAuthToken = JsonSerializer.DeserializeFromString<AcpOAuthToken>(message.Payload as string);

			if (acpOAuthToken != null)
			{
				acpOAuthToken.PermanentConnection = message.Headers.Get("X-Dalrotia-Permanent-Connection-Url");
			}

			return acpOAuthToken;
		}

		private bool IsResponseValid<T>(Message message)
		{
			var payload = new Response<T>(message);
			// True only when IsSuccess accepts the status code, a payload exists and that payload
			// is not an error document.
			return payload.StatusCode.IsSuccess() && payload.Payload != null && !payload.Payload.IsError();
		}

		private bool TryGetOauthError(Message message, out OauthError oauthError)
		{
			// A token response has no "error" field, so Error stays empty and false is returned;
			// any non-empty error value marks the response as an OAuth failure.
			oauthError = JsonSerializer.DeserializeFromString<OauthError>(message.Payload as string);
			return string.IsNullOrEmpty(oauthError?.Error) == false;
		}

		private SingleResourceDocument<User> CreateUsersPayload()
		{
			var userData = new User
			{
				Language = OeProductInfo.Instance.Culture.GetShortLanguageWithDash()
			};
			return CreateResource(userData);
		}

		private SingleResourceDocument<Device> CreateDevicesPayload()
		{
		    // Device attributes are built from the active session's user SID and the experiment
		    // helper.
		    var devicePayload = DeviceFactory.Create(DeviceFactory.CreationFlags.DataRelevantForClientUpdates, sessionManager.GetActiveSession().UserSid, experimentHelper);
		    return CreateResource(devicePayload);
		}

		private SingleResourceDocument<T> CreateResource<T>(T payload)
		{
			// Wraps the attributes in a JSON:API single-resource document whose type name comes
			// from GetAcpTypeName for T.
			return new SingleResourceDocument<T>
			{
				Data = new Resource<T>
				{
					Attributes = payload,
					Type = typeof(T).GetAcpTypeName()
				}
			};
		}

		private string GetDeviceIdFromToken(string oauthToken)
		{
			var deviceIdToken = new JsonWebToken<JwtPayloadData>(oauthToken);
			return deviceIdToken?.Payload?.DeviceId.ToString();
		}

		public event EventHandler<AcpOAuthEventArgs> AuthenticationFinished;

		/// <summary>
		/// Used on timeout and repeat query because the pending step is not known there.
		/// </summary>
		private void RemoveAllPossibleEventHandlers()
		{
			backendRepository.Received -= OnTempTokenReceived;
			backendRepository.Received -= OnTokenReceivedForCustomKitToken;
			backendRepository.Received -= OnAccessTokenReceived;
			backendRepository.Received -= OnRefreshTokenReceived;
			backendRepository.Received -= OnTokenReceivedForCustomKitToken;
			backendRepository.Received -= OnDeviceUpdateReceived;
			backendRepository.Received -= OnTempTokenReceived;
			backendRepository.Received -= OnCreateNewUserReceived;
			backendRepository.Received -= OnCreateNewDeviceReceived;
		}

		private void InvokeAuthenticatedWithTextError(string detail, Message message)
		{
			logger.Value.Warn(detail);
			// The message is null for timeouts and repeat queries, hence the null-conditional
			// payload and status code.
			AuthenticationFinished.SafeInvoke(this, new AcpOAuthEventArgs(new List<Dalrotia.Acp.Messages.JsonApi.Error> {
				new Dalrotia.Acp.Messages.JsonApi.Error
				{
					Title = "Not able to authenticate with the backend",
					Detail = detail
				}
			}, message?.Payload as string, message?.StatusCode));
		}

		private void InvokeAuthenticatedWithOAuthError(OauthError oauthError, Message message)
		{
			// Unlike the text variant this neither logs nor accepts a null message.
			AuthenticationFinished.SafeInvoke(this, new AcpOAuthEventArgs(new List<Dalrotia.Acp.Messages.JsonApi.Error> {
					new Dalrotia.Acp.Messages.JsonApi.Error
					{
						Title = oauthError.Error,
						Detail = oauthError.ErrorDescription
					}
				}, message.Payload as string, message.StatusCode));
		}
	}
}
