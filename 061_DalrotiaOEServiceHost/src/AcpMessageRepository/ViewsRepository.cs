/*
 * Opens a user's service on request. Create, served at the launcher's /views location, resolves
 * the service's open actions and forwards them as ACP requests, blocking until a reply arrives or
 * a timeout passes. A request-type open action is tried first by posting to /user-interfaces with
 * the service id as host; if that fails, the action is dropped and the remaining actions are used.
 * URI actions may get a browser chosen from the service's browser extension state. All remaining
 * actions then go out as one /executions request to the user's launcher UI host, and failures
 * surface as ResourceCreateException carrying an HTTP status code.
 */
using Dalrotia.OE.WinCore;
using IDefaultBrowserInfo = Dalrotia.OE.WinCore.Utility.IDefaultBrowserInfo;
using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.BrowserExtension;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<ApplicationUserRelationInformation>))]
    public class ViewsRepository : BaseResourceRepository<ApplicationUserRelationInformation>
    {
        private readonly IDefaultBrowserInfo defaultBrowserInfo;
        private readonly IBrowserExtensions browserExtensions;
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IServiceModelListStorage serviceModelListStorage;
        /// <summary>
        /// How long HandleExecutionRequest waits for a response; the importing constructor fixes it
        /// at six seconds, while the internal constructor lets the caller choose.
        /// </summary>
        private readonly TimeSpan executionTimeout;

        [ImportingConstructor]
        public ViewsRepository(
            IGlobalResourceProvider globalResourceProvider,
            IAcpMessageBroker acpMessageBroker,
            IServiceModelListStorage serviceModelListStorage,
            IDefaultBrowserInfo defaultBrowserInfo,
            IBrowserExtensions browserExtensions)
            : this(
                globalResourceProvider,
                acpMessageBroker,
                serviceModelListStorage,
                TimeSpan.FromSeconds(6),
                defaultBrowserInfo,
                browserExtensions)
        {
        }

        /// <summary>
        /// The logger is created on first use.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        internal ViewsRepository(
            IGlobalResourceProvider globalResourceProvider,
            IAcpMessageBroker acpMessageBroker,
            IServiceModelListStorage serviceModelListStorage,
            TimeSpan executionTimeout,
            IDefaultBrowserInfo defaultBrowserInfo,
            IBrowserExtensions browserExtensions)
        {
            this.defaultBrowserInfo = defaultBrowserInfo;
            this.browserExtensions = browserExtensions;
            this.globalResourceProvider = globalResourceProvider;
            this.acpMessageBroker = acpMessageBroker;
            this.serviceModelListStorage = serviceModelListStorage;
            this.executionTimeout = executionTimeout;
            RegisterResourceRepository();
        }

        /// <summary>
        /// Success returns an empty resource; every failure path throws ResourceCreateException
        /// through HandleException.
        /// </summary>
        public override Resource<ApplicationUserRelationInformation> Create(Resource<ApplicationUserRelationInformation> resource)
        {
            var serviceModel = serviceModelListStorage.GetServiceModel(
                resource.Attributes.UserSid,
                resource.Attributes.Id);

            // Throws with status 500 when no model exists for this user and id, so the lines below
            // never see a null model.
            ValidateServiceModel(resource, serviceModel);

            var openActions = serviceModel.GetResolvedOpenActions(
                resource.Attributes.AdditionalParameters,
                resource.Attributes.AdditionalCommandLineParameters);

            ValidateOpenActions(resource, openActions);

            // Find returns only the first request-type action; the type is lowercased first, so
            // any casing matches.
            var uiAndExecutionOpenAction = openActions.Find(oa => oa.Type.ToLower().Equals("request"));
            if (uiAndExecutionOpenAction != null)
            {
                // The service id is passed as the host of the user-interfaces request.
                var uiRequest = CreateUserInterfacesRequest(
                    resource.Attributes.Id,
                    resource.Attributes.UserSid);
                try
                {
                    return HandleExecutionRequest(uiRequest);
                }
                catch (ResourceCreateException)
                {
                    // Only a ResourceCreateException triggers the fallback. The failed action is
                    // removed and the list is checked again, so a service whose only action was
                    // the request action fails here with 500; other exceptions propagate.
                    openActions.Remove(uiAndExecutionOpenAction);
                    ValidateOpenActions(resource, openActions);
                }
            }

            if (openActions.Any(oa => oa.Type.ToLower().Equals("uri")))
            {
                openActions = AddBrowserToUriOpenActions(
                    resource.Attributes.Id,
                    resource.Attributes.UserSid,
                    openActions);
            }

            // All remaining actions, including any further request-type entries after the first,
            // go in one executions request.
            var request = CreateExecutionRequest(openActions, resource.Attributes.UserSid);
            return HandleExecutionRequest(request);
        }

        private List<OpenActionData> AddBrowserToUriOpenActions(string serviceId, string userSid, List<OpenActionData> openActions)
        {
            try
            {
                // One browser is computed for the service and assigned to every URI action.
                var browser = GetBrowserForService(serviceId, userSid);
                foreach (var openAction in openActions.Where(o => o.Type.ToLower().Equals("uri")))
                {
                    openAction.Value.Browser = browser;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged at info level and the list is still returned, so
                // launching goes on even if some actions lack a browser.
                logger.Value.Info("Unable to add browser to open action data: " + ex.Message);
            }

            return openActions;
        }

        /// <summary>
        /// Prefers the user's default browser when an enabled extension exists there, otherwise the
        /// first browser with an enabled extension, otherwise the default browser. Example: with
        /// default browser A and an extension enabled only in browser B, the result is B; with no
        /// enabled extension at all, it is A. Missing extension info or missing default browser
        /// data gives the default Browser value.
        /// </summary>
        private Browser GetBrowserForService(string serviceId, string userSid)
        {
            var extensionInfo = this.browserExtensions.GetExtensionInfo(serviceId, userSid);

            if (extensionInfo == null || !extensionInfo.Any())
            {
                return default(Browser);
            }

            var defaultBrowserData = this.defaultBrowserInfo.GetBrowserData(userSid);

            if (defaultBrowserData == null)
            {
                return default(Browser);
            }

            if (extensionInfo.Any(e => e.ExtensionEnabled && e.Browser == defaultBrowserData.Browser))
            {
                return defaultBrowserData.Browser;
            }

            return extensionInfo.FirstOrDefault(e => e.ExtensionEnabled)?.Browser ?? defaultBrowserData.Browser;
        }

        private void ValidateOpenActions(
            Resource<ApplicationUserRelationInformation> resource,
            List<OpenActionData> openActions)
        {
            // HandleException with throwException true always throws, so this method returns
            // normally only for a non-empty list.
            if (openActions == null || openActions.Count == 0)
            {
                HandleException(
                    throwException: true,
                    error: new Error
                    {
                        Title = "No open actions found in manifest.",
                        Detail = "No open actions found for service model " + resource.Attributes.Id + "."
                    },
                    statusCode: HttpStatusCode.InternalServerError);
            }
        }

        private void ValidateServiceModel(
            Resource<ApplicationUserRelationInformation> resource,
            ServiceModel serviceModel)
        {
            if (serviceModel == null)
            {
                const bool throwException = true;
                var error = new Error()
                {
                    Title = "Service model not found.",
                    Detail = "Service model " + resource.Attributes.Id + " for user " + resource.Attributes.UserSid + " not found."
                };
                HandleException(
                    throwException,
                    error,
                    HttpStatusCode.InternalServerError);
            }
        }

        private Request<List<OpenActionData>> CreateExecutionRequest(
            List<OpenActionData> openActions,
            string userSid)
        {
            // Executions go to the launcher UI host for this user, with the open action list as
            // attributes.
            return Request.Create<List<OpenActionData>>(
                "POST",
                Hosts.LauncherUi(userSid),
                "/executions",
                new Resource<List<OpenActionData>>
                {
                    Type = "executions",
                    Attributes = openActions
                });
        }

        private Request<UserInterfacesData> CreateUserInterfacesRequest(string host, string userSid)
        {
            return Request.Create<UserInterfacesData>(
                "POST",
                host,
                "/user-interfaces",
                new Resource<UserInterfacesData>
                {
                    Attributes = new UserInterfacesData() { UserSid = userSid }
                });
        }

        /// <summary>
        /// Dispatches the request and blocks the calling thread on an AutoResetEvent until the
        /// response callback signals or executionTimeout passes. The callback records the outcome
        /// in captured locals. Any status other than 200 or 201 marks a failure with that status, a
        /// response that cannot be converted marks BadRequest, and only the first payload error is
        /// kept. Example: a 404 reply with two errors throws ResourceCreateException(404) with the
        /// first error.
        /// </summary>
        private Resource<ApplicationUserRelationInformation> HandleExecutionRequest<T>(Request<T> request)
        {
            var autoEvent = new AutoResetEvent(false);
            var throwException = false;
            var statusCode = HttpStatusCode.RequestTimeout;
            Error error = null;

            acpMessageBroker.DispatchRequest(
                request,
                response =>
                {
                    var content = Response<T>.ConvertFrom(response);

                    if (content == null || (content.StatusCode != HttpStatusCode.OK && content.StatusCode != HttpStatusCode.Created))
                    {
                        statusCode = content != null ? content.StatusCode : HttpStatusCode.BadRequest;
                        if (content != null && content.Payload != null && content.Payload.Errors != null)
                        {
                            error = content.Payload.Errors.First();
                        }

                        throwException = true;
                    }

                    autoEvent.Set();
                });

            // On timeout this throws RequestTimeout with no errors, so the line below runs only
            // after the callback has signaled.
            if (!autoEvent.WaitOne(executionTimeout))
            {
                HandleException(
                    throwException: true,
                    error: null,
                    statusCode: HttpStatusCode.RequestTimeout);
            }

            // statusCode starts as RequestTimeout but is only used when the callback set
            // throwException, which also overwrote it.
            return HandleException(throwException, error, statusCode);
        }

        /// <summary>
        /// Returns an empty resource only when throwException is false; otherwise it always throws,
        /// with the given error or with an empty error array. The validation helpers call it only
        /// for the throw.
        /// </summary>
        private Resource<ApplicationUserRelationInformation> HandleException(
            bool throwException,
            Error error,
            HttpStatusCode statusCode)
        {
            if (!throwException)
            {
                return new Resource<ApplicationUserRelationInformation>();
            }

            if (error != null)
            {
                throw new ResourceCreateException(statusCode, new[] { error });
            }

            throw new ResourceCreateException(statusCode, new Error[0]);
        }

        private void RegisterResourceRepository()
        {
            globalResourceProvider.RegisterResourceRepository(
                this,
                new ResourceLocation { Host = "launcher", Path = "/views" });
        }
    }
}
