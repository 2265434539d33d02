/*
 * Turns an incoming app-event resource into a backend post, enriched with user, device and
 * experiment data. The constructor registers the repository with the global resource provider
 * under launcher/app-events, so no separate setup call is needed. Create first checks the
 * callbacks, the event and the token in its meta JSON, and throws on those failures. It then asks
 * for the device id asynchronously, and inside that callback attaches the user and device
 * relationships and any experiment before posting with the token. From that point on, every
 * failure reaches the caller through the error callback, and success returns the modified
 * resource.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    using Dalrotia.Acp.Resources.ConnectClient;
    using Dalrotia.OE.Communicator.Interface;

    /// <summary>
    /// Resource repository for the app-events.
    /// </summary>
    [Export(typeof(IResourceRepositoryAsync<AppEvents>))]
    public class AppEventsRepositoryAsync : BaseResourceRepositoryAsync<AppEvents>
    {
        /// <summary>
        /// Backend path that PostDataAsync sends the event document to, alongside the token taken
        /// from the event's meta data.
        /// </summary>
        private const string BackendAppEventsPath = "/v2/app-events";
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IHttpsMessageTarget httpsMessageTarget;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly IRemoteResource<ProfileInfoData> usersRemoteResource;
        private readonly IExperimentHelper experimentHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppEventsRepositoryAsync"/> class.
        /// </summary>
        /// <param name="globalResourceProvider">The global resource provider.</param>
        /// <param name="httpsMessageTarget">The https message target.</param>
        /// <param name="backendDeviceIdProvider">The backend device id provider.</param>
        /// <param name="usersRemoteResource">The users remote resource.</param>
        /// <param name="experimentHelper">The experiment helper.</param>
        [ImportingConstructor]
        public AppEventsRepositoryAsync(
            IGlobalResourceProvider globalResourceProvider,
            IHttpsMessageTarget httpsMessageTarget,
            IBackendDeviceIdProvider backendDeviceIdProvider,
            IRemoteResource<ProfileInfoData> usersRemoteResource,
            IExperimentHelper experimentHelper)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.httpsMessageTarget = httpsMessageTarget;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.usersRemoteResource = usersRemoteResource;
            this.experimentHelper = experimentHelper;

            // Registering inside the constructor makes the repository reachable under
            // launcher/app-events as soon as composition creates it.
            this.RegisterResource();
        }

        private void RegisterResource()
        {
            // Location that the global resource provider maps to this repository; it differs from
            // the backend path the event is posted to.
            var appEventsPath = new ResourceLocation { Host = "launcher", Path = "/app-events" };
            this.globalResourceProvider.RegisterResourceRepository<AppEvents>(this, appEventsPath);
        }

        /// <inheritdoc />
        public override void Create(Resource<AppEvents> appEvent, Action<Resource<AppEvents>> responseCallback, Action<Exception> errorCallback)
        {
            // The callbacks are checked first because every later failure inside the asynchronous
            // part can only be reported through errorCallback. The checks up to the token test
            // throw to the caller synchronously.
            if (responseCallback == null ||
                errorCallback == null)
            {
                throw this.CreateResourceCreateException(HttpStatusCode.BadRequest, "Invalid callbacks", "Either the response callback or the error callback is null");
            }

            if (appEvent == null)
            {
                throw this.CreateResourceCreateException(HttpStatusCode.BadRequest, "App-event is empty", "The resource<app-event> is not filled.");
            }

            // Meta.Data holds a JSON string that is read as AppEventMetaData. A missing Meta
            // reaches the deserializer as null, and the null-conditional on the next check covers
            // a null result.
            var metaData = this.GetMetaData(appEvent);

            // The token must be non-empty because it is the first argument of the backend post
            // further down.
            if (string.IsNullOrEmpty(metaData?.Token))
            {
                throw this.CreateResourceCreateException(HttpStatusCode.BadRequest, "Token is missing", "The resource<app-event> does not contain a token in meta data.");
            }

            // The work continues in the device-id callback. If the device id cannot be read, the
            // failure callback wraps the provider's message into a BadRequest
            // ResourceCreateException.
            this.backendDeviceIdProvider.GetDeviceIdAsync(
                deviceId =>
                {
                    // The token has already been captured in metaData, so Meta is cleared and the
                    // posted document carries no meta block.
                    appEvent.Meta = null;
                    // GetUserId throws a ResourceCreateException when the user can't be read; here
                    // that happens inside the device-id callback, so it is passed to the error
                    // callback.
                    string userId;
                    try
                    {
                        userId = this.GetUserId();
                    }
                    catch (ResourceCreateException e)
                    {
                        errorCallback(e);
                        // Returning here skips the relationships and the post, so errorCallback is
                        // the only callback invoked for this event.
                        return;
                    }

                    // The user and device are attached as JSON:API relationships of type users and
                    // devices.
                    appEvent.AddRelationship("user", new Relationship { Id = userId, Type = "users" });
                    appEvent.AddRelationship("device", new Relationship { Id = deviceId, Type = "devices" });

                    // The experiment entry is added only when the experiment helper reports a
                    // group or an id.
                    this.AddSpotlightExperiment(appEvent);

                    // The status code from the post goes to HandleResponse, which chooses between
                    // responseCallback and errorCallback.
                    this.httpsMessageTarget.PostDataAsync(
                        metaData.Token,
                        AppEventsRepositoryAsync.BackendAppEventsPath,
                        new SingleResourceDocument<AppEvents> { Data = appEvent },
                        statusCode => { this.HandleResponse(appEvent, responseCallback, errorCallback, statusCode); });
                },
                ex => { errorCallback(this.CreateResourceCreateException(HttpStatusCode.BadRequest, "No device ID available", $"Could not read the device ID, please try again later. Reason: {ex.Message}")); });
        }

        /// <summary>
        /// The experiment list is created on demand and the entry is appended without checking for
        /// duplicates. For example, an event that already lists one experiment ends up with two.
        /// </summary>
        private void AddSpotlightExperiment(Resource<AppEvents> appEvent)
        {
            var spotlightExperiment = this.GetSpotlightExperiment();

            if (spotlightExperiment == null)
            {
                return;
            }

            if (appEvent.Attributes.Experiments == null)
            {
                appEvent.Attributes.Experiments = new System.Collections.Generic.List<AppEvents.Experiment>();
            }

            appEvent.Attributes.Experiments.Add(spotlightExperiment);
        }

        private AppEvents.Experiment GetSpotlightExperiment()
        {
            var experimentGroup = this.experimentHelper.GetExperimentGroup();
            var experimentId = this.experimentHelper.GetExperimentId();

            // Null is returned only when both values are empty. If just one is set, the other is
            // kept as is; for example, group "B" with an empty id gives an Experiment with Group
            // "B" and an empty Id.
            if (string.IsNullOrEmpty(experimentGroup) && string.IsNullOrEmpty(experimentId))
            {
                return null;
            }

            return new AppEvents.Experiment
            {
                Group = experimentGroup,
                Id = experimentId
            };
        }

        private string GetUserId()
        {
            try
            {
                // Takes the id of the first user returned by GetAll. An empty list makes First
                // throw, and that exception, like any other failure here, is rethrown as a
                // BadRequest ResourceCreateException.
                return this.usersRemoteResource.GetAll().Data.First().Id;
            }
            catch (Exception e)
            {
                throw this.CreateResourceCreateException(HttpStatusCode.BadRequest, "No user ID available", $"Could not read the user ID, please try again later. Reason: {e.Message}");
            }
        }

        private void HandleResponse(Resource<AppEvents> appEvent, Action<Resource<AppEvents>> responseCallback, Action<Exception> errorCallback, HttpStatusCode statusCode)
        {
            // On success the same resource instance is returned, now without meta and with the
            // added relationships and experiment.
            if (statusCode.IsSuccess())
            {
                responseCallback(appEvent);
            }
            else
            {
                // The backend's status code is kept on the exception instead of being mapped to
                // BadRequest.
                errorCallback(this.CreateResourceCreateException(statusCode, "App-Event was not created", "An error occured while processing the request."));
            }
        }

        private ResourceCreateException CreateResourceCreateException(HttpStatusCode statusCode, string title, string detail)
        {
            // Every error raised by this repository carries exactly one Error entry built from the
            // given title and detail.
            return new ResourceCreateException(
                statusCode,
                new[]
                {
                    new Error
                    {
                        Detail = detail,
                        Title = title
                    }
                });
        }

        private AppEventMetaData GetMetaData(Resource<AppEvents> appEvent)
        {
            return ServiceStack.Text.JsonSerializer.DeserializeFromString<AppEventMetaData>(appEvent.Meta?.Data);
        }
    }
}
