/*
 * Turns "DASHBOARDURL.REQUEST" messages into a dashboard login URL sent back to the requester.
 * Start registers the message descriptors and the request handler. If no valid OAuth token exists,
 * the request is parked on AuthenticationChanged and authentication is started; otherwise it is
 * sent at once. Send asks the backend for an anonymous (ADLU) or one-time (OTLU) login URL
 * depending on whether the user is anonymous. The backend callback maps the reply to a success or
 * error response. A successful anonymous reply also starts the communicator's periodic check for
 * the anonymous user registering.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceProcess;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
	[Export(typeof(IServiceModule))]
	[Export(typeof(DashboardUrlRequestHandler))]
	public class DashboardUrlRequestHandler : IServiceModule
	{
		private readonly IMessageBroker messageBroker;
		private readonly ICommunicator communicator;
		private readonly IAcpOauthValidator acpOauthValidator;
		private EventHandler<AcpOAuthEventArgs> onAuthenticationChanged;

		[ImportingConstructor]
		public DashboardUrlRequestHandler(IMessageBroker messageBroker, ICommunicator communicator, IAcpOauthValidator acpOauthValidator)
		{
			this.messageBroker = messageBroker;
			this.communicator = communicator;
			this.acpOauthValidator = acpOauthValidator;
		}

	    public string Name
	    {
	        get { return "DashboardUrlRequestHandler"; }
	    }

	    public bool Start()
		{
			// Both the typed message descriptors and the handler are set up here, so requests sent
			// before Start are not handled.
			RegisterMessages();
            messageBroker.RegisterMessageHandler(HandleDashboardUrlRequestMessage, "DASHBOARDURL.REQUEST");
			return true;
		}

		private void RegisterMessages()
		{
			MessageSerializer.RegisterMessages(DashboardUrlRequestMessages.MessageDescriptors);
			MessageSerializer.RegisterMessages(AnonymousDashboardLoginUrlMessages.MessageDescriptors);
			MessageSerializer.RegisterMessages(OneTimeLoginUrlMessages.MessageDescriptors);
		}

        public bool Stop()
	    {
            return true;
	    }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
	    {
	    }

	    private void HandleDashboardUrlRequestMessage(Message message, Session session, MessageAcl messageAcl)
		{
			var requestMessage = message as Message<ConnectWebParameters>;
			// A message that is not typed with ConnectWebParameters, or that carries another
			// command, is dropped without a reply.
			if (requestMessage == null || message.Command != "DASHBOARDURL.REQUEST")
			{
				return;
			}

			if (!acpOauthValidator.HasValidToken())
			{
				// The handler is attached before AuthenticateAsync is called, so a change raised
				// during or right after that call still reaches it.
				WaitUntilAuthenticationChanged(session, requestMessage);
				acpOauthValidator.AuthenticateAsync();
			}
			else
			{
				Send(session, requestMessage);
			}
		}

		/// <summary>
		/// Only the most recent pending handler is kept in the field. Each handler removes itself
		/// after the first successful authentication, so every parked request is sent once.
		/// </summary>
		private void WaitUntilAuthenticationChanged(Session session, Message<ConnectWebParameters> requestMessage)
		{
			EventHandler<AcpOAuthEventArgs> handler = null;
			handler = (sender, args) =>
			{
				// An unauthenticated notification leaves the handler attached, so the request
				// stays parked until a later successful change.
				if (!args.IsAuthenticated)
				{
					return;
				}

				Send(session, requestMessage);
				acpOauthValidator.AuthenticationChanged -= handler;
			};
			onAuthenticationChanged = handler;
			acpOauthValidator.AuthenticationChanged += handler;
		}

		private void Send(Session session, Message<ConnectWebParameters> requestMessage)
		{
			var isAnonymousUser = acpOauthValidator.IsAnonymous();

			// Anonymous users get an ADLU request, which also carries the device id and a fixed
			// partner id; all other users get an OTLU request.
			var connectWebMessage = isAnonymousUser
				? CreateAdluMessage(requestMessage.Parameters)
				: CreateOtluMessage(requestMessage.Parameters);

			// The callback captures the original request so the reply can reuse its Id, and it
			// answers on the session the broker hands back.
			var requestHandler = new CallbackMessageHandler((response, responseSession, acl) => HandleBackendResponse(requestMessage, response, responseSession));
			messageBroker.DispatchRequestAsync(connectWebMessage, session, requestHandler);
		}

		private System.Uri GetDefaultUriForLoginPageLocalized()
		{
			// The URL is built by string concatenation: the fixed host, then the language code,
			// then the fragment for the login route.
			var languageCode = OeProductInfo.Instance.Culture.GetShortLanguageWithDash();
			return new System.Uri("https://my.dalrotia.com/" + languageCode + "#auth/login");
		}

		private void HandleBackendResponse(Message<ConnectWebParameters> request, Message backendResponse, Session session)
		{
			var dashboardUrlMessage = CreateDashboardUrlResponse(request, backendResponse);
			// A null result means the backend response id was not recognized or its payload had an
			// unexpected type, and the requester then gets no reply.
			if (dashboardUrlMessage != null)
			{
				var messageToSend = dashboardUrlMessage;
				messageBroker.DispatchResponseAsync(messageToSend, session);
			}

			// Polling starts after the dashboard response has been handled, whether or not one was
			// sent.
			if (backendResponse.ResponseId.ToString() == "AUTH.LOGIN.GENERATE_ADLU.SUCCESS")
			{
				PeriodicallyCheckAnonymousUserRegistration(backendResponse as Message<AnonymousDashboardLoginResponse>);
			}
		}

		private Message CreateDashboardUrlResponse(Message<ConnectWebParameters> request, Message backendResponse)
		{
			switch (backendResponse.ResponseId.ToString())
			{
				case "AUTH.LOGIN.GENERATE_OTLU.SUCCESS":
					{
						// A success id whose payload is not the expected type yields null, so
						// nothing is sent back.
						var otluResponse = backendResponse as Message<OneTimeLoginResponse>;
						if (otluResponse == null)
						{
							return null;
						}

						return CreateDashboardUrlSuccessMessage(request.Id, new OpenDashboardResult
						{
							Target = otluResponse.Parameters.Target,
							Url = otluResponse.Parameters.OTLU,
							WindowId = otluResponse.Parameters.WindowId
						});
					}
				// OTLU and ADLU generation errors still produce a success response with the
				// localized login page URL and no target or window id. Only
				// BACKEND.SEND_MESSAGE.ERROR yields an error response.
				case "AUTH.LOGIN.GENERATE_OTLU.ERROR":
					return CreateDashboardUrlSuccessMessage(request.Id,
						new OpenDashboardResult { Url = GetDefaultUriForLoginPageLocalized().ToString() });
				case "AUTH.LOGIN.GENERATE_ADLU.SUCCESS":
					{
						var adluResponse = backendResponse as Message<AnonymousDashboardLoginResponse>;
						if (adluResponse == null)
						{
							return null;
						}

						return CreateDashboardUrlSuccessMessage(request.Id, new OpenDashboardResult
						{
							Target = adluResponse.Parameters.Target,
							Url = adluResponse.Parameters.ADLU,
							WindowId = adluResponse.Parameters.WindowId
						});
					}
				case "AUTH.LOGIN.GENERATE_ADLU.ERROR":
					return CreateDashboardUrlSuccessMessage(request.Id,
						new OpenDashboardResult { Url = GetDefaultUriForLoginPageLocalized().ToString() });
				case "BACKEND.SEND_MESSAGE.ERROR":
					return CreateDashboardUrlErrorMessage(request.Id);
				default:
					return null;
			}
		}

		private Message CreateDashboardUrlSuccessMessage(string requestId, OpenDashboardResult openDashboardResult)
		{
			return Message.CreateResponse(requestId, "DASHBOARDURL.REQUEST.SUCCESS", openDashboardResult);
		}

		private Message CreateDashboardUrlErrorMessage(string requestId)
		{
			return Message.CreateResponse(requestId, "DASHBOARDURL.REQUEST.ERROR");
		}

		private Message CreateAdluMessage(ConnectWebParameters parameters)
		{
			return Message.CreateRequest("AUTH.LOGIN.GENERATE_ADLU", new AnonymousDashboardLoginUrlData
			{
				DeviceId = DeviceInformation.Instance.DeviceId,
				Section = parameters.Section,
				Service = parameters.Service,
				Slider = parameters.Slider,
				Lightbox = parameters.Lightbox,
				ExtraParameters = parameters.ExtraParams,
				Target = parameters.Target,
				WindowId = parameters.WindowId,
				PartnerId = "dalrotia",
				ProductAcronym = parameters.ProductAcronym,
				WindowPosition = parameters.WindowPosition,
				Source = parameters.Source
			});
		}

		private Message CreateOtluMessage(ConnectWebParameters parameters)
		{
			return Message.CreateRequest("AUTH.LOGIN.GENERATE_OTLU", new OneTimeLoginUrlData
			{
				Section = parameters.Section,
				Service = parameters.Service,
				Slider = parameters.Slider,
				Lightbox = parameters.Lightbox,
				ExtraParameters = parameters.ExtraParams,
				Target = parameters.Target,
				WindowId = parameters.WindowId,
				ProductAcronym = parameters.ProductAcronym,
				WindowPosition = parameters.WindowPosition,
				Source = parameters.Source
			});
		}

		private void PeriodicallyCheckAnonymousUserRegistration(Message<AnonymousDashboardLoginResponse> message)
		{
			// Nothing is polled when the process owner has no user SID or when the ADLU payload
			// has an unexpected type.
			if (string.IsNullOrEmpty(SessionUtils.GetProcessOwnerUserSid()) || message == null)
			{
				return;
			}

            // The backend values are in seconds; for example, 30 and 600 become TimeSpans of
            // 00:00:30 and 00:10:00.
            communicator.PeriodicallyCheckAnonymousUserRegistration(
					TimeSpan.FromSeconds(message.Parameters.PollIntervalInSeconds),
					TimeSpan.FromSeconds(message.Parameters.PollTimeOutInSeconds));
		}
	}
}
