/*
 * Keeps per-user service models in step with the machine's install state and serves two broker
 * commands: listing service models and deploying a service. The constructor subscribes to
 * status-provider and storage events, registers the command handlers, then replays the "model
 * created" handler for every model already stored. A deploy request becomes a ServiceInstallTask
 * whose package holds the main product followed by its prerequisites; it is also recorded as a
 * bundled product and queued. CheckBundledProductsConfiguration later re-queues recorded bundled
 * products, and the shared finish callback removes a record once its install succeeds or is
 * canceled.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Exported to MEF as IServicesListManager; the importing constructor makes the container
    /// supply all ten dependencies.
    /// </summary>
    [Export(typeof (IServicesListManager))]
    public class ServicesListManager : IServicesListManager, IDisposable, IMessageHandler
    {
        /// <summary>
        /// Created on first access to Value, so no logger exists until the first log call.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(WinCore.LoggerFacade.GetCurrentClassLogger);

        private readonly IAuthenticator authenticator;
        private readonly ICustomInstallerFactory customInstallerFactory;
        private readonly IServiceInstallerFactory serviceInstallerFactory;
        private readonly IServiceStatusProviderContainer serviceStatusProviderContainer;
        private readonly IServiceInstallQueue serviceInstallQueue;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IBundledProductsStorage bundledProductsStorage;
        private readonly IDesktopApplications desktopApplications;
        private readonly ISessionManager sessionManager;
        private readonly IMessageBroker messageBroker;
        /// <summary>
        /// Set by Dispose(bool) on its first call, so later Dispose calls skip unregistering the
        /// handlers.
        /// </summary>
        private bool disposed;

        [ImportingConstructor]
        public ServicesListManager(
            IServiceStatusProviderContainer serviceStatusProviderContainer,
            IAuthenticator authenticator,
            IServiceInstallQueue serviceInstallQueue,
            IServiceModelListStorage serviceModelListStorage,
            IBundledProductsStorage bundledProductsStorage,
            IDesktopApplications desktopApplications,
            ISessionManager sessionManager,
            ICustomInstallerFactory customInstallerFactory,
            IMessageBroker messageBroker,
            IServiceInstallerFactory serviceInstallerFactory)
        {
            this.serviceStatusProviderContainer = serviceStatusProviderContainer;

            this.authenticator = authenticator;
            this.messageBroker = messageBroker;
            this.serviceInstallerFactory = serviceInstallerFactory;

            this.serviceInstallQueue = serviceInstallQueue;
            this.serviceModelListStorage = serviceModelListStorage;
            this.bundledProductsStorage = bundledProductsStorage;
            this.desktopApplications = desktopApplications;
            this.sessionManager = sessionManager;
            this.customInstallerFactory = customInstallerFactory;
            // Subscriptions come after every field is assigned, because the handlers read
            // sessionManager, serviceModelListStorage and desktopApplications.
            this.serviceStatusProviderContainer.ServiceStateChanged += ServiceStatusProviderContainerOnServiceStateChanged;
            this.serviceStatusProviderContainer.InstallLocationChanged += ServiceStatusProviderContainerOnInstallLocationChanged;

            // Created and updated events both apply local state to a single model; the
            // dictionary-changed event pushes the current user's whole dictionary to the active
            // session.
            this.serviceModelListStorage.ServiceModelCreated += ServiceModelListStorage_ServiceModelCreated;
            this.serviceModelListStorage.ServiceModelUpdated += ServiceModelListStorage_ServiceModelUpdated;
            this.serviceModelListStorage.ServiceModelDictionaryChanged += ServiceModelDictionaryChanged;

            // Descriptors are registered before the handlers so that an incoming SVC.DEPLOY can
            // already be deserialized into Message<ServiceDeployMessage>. The handlers are
            // registered only once every field they read is assigned, as the broker hands a
            // message queued for them over at once.
            InitMessageDescriptors();
            RegisterMessageHandlers();

            // Runs after the storage subscriptions, so models stored before this instance existed
            // get the same local status, install location and static checks as models announced
            // later by event.
            TriggerServiceModelCreatedForExistingServiceModels();
        }

        /// <summary>
        /// Prefers the user authenticated on the backend and falls back to the active session.
        /// It is empty when neither applies, and callers treat empty as "no user" and do nothing.
        /// </summary>
        private string UserSid
        {
            // Computed on every read, so two reads may disagree if authentication or the active
            // session changes in between; HandleServiceDeployCommand therefore copies it into a
            // local once.
            get
            {
                if (!string.IsNullOrEmpty(this.authenticator.AuthenticatedUserSid))
                {
                    return authenticator.AuthenticatedUserSid;
                }
                var session = this.sessionManager.GetActiveSession();
                // An invalid session gives an empty string rather than null, and every caller
                // tests it with IsNullOrEmpty.
                if (!session.IsValid)
                {
                    return string.Empty;
                }
                return session.UserSid;
            }
        }

        /// <summary>
        /// Both commands go to this instance's HandleMessage, which tells them apart by exact
        /// command string.
        /// </summary>
        private void RegisterMessageHandlers()
        {
            this.messageBroker.RegisterMessageHandler(this, "SVC.GET_SERVICEMODEL_LIST", null);
            this.messageBroker.RegisterMessageHandler(this, "SVC.DEPLOY", null);
        }

        /// <summary>
        /// Each command id is unregistered in its own call, mirroring the two registrations.
        /// </summary>
        private void UnregisterMessageHandlers()
        {
            TryUnregisterMessageHandler("SVC.GET_SERVICEMODEL_LIST");
            TryUnregisterMessageHandler("SVC.DEPLOY");
        }

        private void TryUnregisterMessageHandler(string commandId)
        {
            // One Catch.All call per command id, so the two unregister calls are wrapped
            // independently.
            Catch.All(() => this.messageBroker.UnregisterMessageHandler(this, commandId));
        }

        /// <summary>
        /// The outer dictionary is keyed by user SID, the inner one by service; the created handler
        /// is called directly with this as sender, once per stored model of every user.
        /// </summary>
        private void TriggerServiceModelCreatedForExistingServiceModels()
        {
            foreach (var serviceModelDictionaryPair in serviceModelListStorage.GetAllServiceModels())
            {
                var userSid = serviceModelDictionaryPair.Key;
                foreach(var serviceModelpair in serviceModelDictionaryPair.Value)
                {
                    logger.Value.Debug("Trigger service model created event for " + serviceModelpair.Value.ServiceIdentifier);
                    ServiceModelListStorage_ServiceModelCreated(this, new ServiceModelCreatedEventArgs(serviceModelpair.Value, userSid));
                }
            }
        }

        /// <summary>
        /// Acts only for the current user. With no authenticated SID and no valid session, UserSid
        /// is empty and nothing is sent.
        /// </summary>
        private void ServiceModelDictionaryChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(UserSid))
            {
                return;
            }
            // UserSid is read again here, so it is recomputed after the check above.
            var serviceModelDictionary = serviceModelListStorage.GetServiceModelDictionary(UserSid);
            if (serviceModelDictionary == null)
            {
                return;
            }

            // Static install checks are reapplied before sending, so the notified dictionary
            // carries their forced statuses.
            UpdateStaticInstallCheck(serviceModelDictionary);

            DispatchServiceModelDictionaryNotification(serviceModelDictionary, sessionManager.GetActiveSession());
        }

        /// <summary>
        /// Commands are compared exactly and case-sensitively; any other command falls through and
        /// nothing is done.
        /// </summary>
        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command.Equals("SVC.DEPLOY"))
            {
                // The as cast yields null if the serializer returns a different type, and ?. then
                // covers both a null message and missing Parameters.
                var jsonObjectMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<ServiceDeployMessage>;
                if (jsonObjectMessage?.Parameters == null)
                {
                    logger.Value.Error("Invalid service deploy message received.");
                    return;
                }

                HandleServiceDeployCommand(jsonObjectMessage);
                return;
            }
            else if (command.Equals("SVC.GET_SERVICEMODEL_LIST"))
            {
                // The list request is read as a plain Message; only its Id is used later, to
                // address the response.
                var request = ServiceStack.Text.JsonSerializer.DeserializeFromString<Message>(message);
                HandleServicesGetServiceModelList(request);
                return;
            }
        }

        /// <summary>
        /// Uses the active session's SID, not the authenticated SID that UserSid prefers, so a
        /// request without a valid session gets no reply.
        /// </summary>
        private void HandleServicesGetServiceModelList(Message request)
        {
            var activeSession = this.sessionManager.GetActiveSession();
            if (!activeSession.IsValid)
            {
                return;
            }

            var notificationData = serviceModelListStorage.GetServiceModelDictionary(activeSession.UserSid);
            if (notificationData != null)
            {
                // Sent as a response tied to request.Id, while the other dispatch paths send
                // unsolicited notifications.
                DispatchServiceModelDictionaryResponse(notificationData, sessionManager.GetActiveSession(), request);
            }
        }

        /// <summary>
        /// Builds one install task for the requested service, records it as a bundled product,
        /// queues it and pushes the updated model list.
        /// </summary>
        private void HandleServiceDeployCommand(Message<ServiceDeployMessage> jsonObjectMessage)
        {
            // Copied once so the storage lookup, the task and the dictionary fetch all use the
            // same SID.
            var userSid = UserSid;
            if (string.IsNullOrEmpty(userSid) || jsonObjectMessage == null)
            {
                return;
            }

            var deployJob = jsonObjectMessage.Parameters;
            var serviceModel = serviceModelListStorage.GetServiceModel(userSid, deployJob.ServiceIdentifier);
            // An unknown service is logged and dropped; the backend receives no reply.
            if (serviceModel == null)
            {
                logger.Value.Warn("Could not deploy {0}. Service is not known.", deployJob.ServiceIdentifier);
                return;
            }

            // FinishedAction captures this serviceModel, so the shared finish callback later acts
            // on the same model instance the task installs.
            var serviceInstallTask = new ServiceInstallTask
            {
                DeployMessageId = jsonObjectMessage.Id,
                ServiceModel = serviceModel,
                UniqueServiceId = deployJob.UniqueServiceId,
                BundleId = deployJob.BundleId,
                FinishedAction = (eventArgs) => BundleServiceInstallationFinished(serviceModel, eventArgs),
                ServiceInstaller = this.serviceInstallerFactory.Create(serviceModel),
                DeploySource = DeploySource.Backend
            };

            // Maps the requested interval in seconds: 0 gives TimeSpan.Zero, 5 gives five seconds.
            serviceInstallTask.DownloadProgressUpdateInterval = deployJob.ProgressSendIntervalInSeconds == 0
                ? TimeSpan.Zero
                : TimeSpan.FromSeconds(deployJob.ProgressSendIntervalInSeconds);
            serviceInstallTask.UserSid = userSid;
            serviceInstallTask.ForceDeployment = deployJob.ForceDeployment;
            serviceInstallTask.ProductAcronym = deployJob.ProductAcronym;

            // The main product is always the first package item; AddPrerequisitesToInstallTask
            // appends any prerequisites after it.
            serviceInstallTask.Package = new List<IPackageItem>
                                         {
                                             new PackageItem
                                                 {
                                                     // An empty Parameters string becomes null; any other
                                                     // value, including null, passes through as given.
                                                     DownloadUri = deployJob.Url,
                                                     CommandLineParameters = deployJob.Parameters != string.Empty ? deployJob.Parameters : null,
                                                     LicenseKey = deployJob.License,
                                                     PublicKeys = serviceModel.PublicKeys,
                                                     ProcessStartBehavior =
                                                         deployJob.ProcessStartContext.GetValueOrDefault(),
                                                     CustomInstaller = customInstallerFactory.Create(serviceModel),
                                                     ServiceInstallerMonitor = ServiceInstallerMonitorFactory.Create(deployJob.ServiceIdentifier),
                                                     ReturnCodeActions = deployJob.ReturnCodeActions,
                                                     Data = deployJob.Data,
                                                     Email = deployJob.Email,
                                                     RelatedServiceIdentifier = deployJob.ServiceIdentifier
                                                 }
                                         };

            // Runs after the package list is created, since it appends to
            // serviceInstallTask.Package.
            AddPrerequisitesToInstallTask(serviceModel, serviceInstallTask);

            // Recorded before queueing, so CheckBundledProductsConfiguration can queue the product
            // again until BundleServiceInstallationFinished removes the record.
            bundledProductsStorage.AddBundledProduct(serviceInstallTask.ServiceModel.ServiceIdentifier,
                deployJob.Url.AbsoluteUri,
                deployJob.License,
                deployJob.Email,
                deployJob.Parameters,
                deployJob.ProcessStartContext,
                deployJob.ReturnCodeActions,
                deployJob.Data,
                deployJob.ForceDeployment,
                deployJob.UniqueServiceId,
                deployJob.BundleId,
                deployJob.ProductAcronym);

            // The notification below is sent right after queueing, not after the install
            // completes.
            serviceInstallQueue.EnqueueServiceInstall(serviceInstallTask);

            // The dictionary is fetched again so the active session sees the state that exists
            // after queueing.
            var newServiceModelDictionary = serviceModelListStorage.GetServiceModelDictionary(userSid);
            DispatchServiceModelDictionaryNotification(newServiceModelDictionary, sessionManager.GetActiveSession());
        }

        /// <summary>
        /// Called from the constructor before the handlers are registered, so incoming deploy
        /// payloads can be deserialized.
        /// </summary>
        protected void InitMessageDescriptors()
        {

            MessageSerializer.RegisterMessages(ServicesInfoMessages.MessageDescriptors);
        }

        /// <summary>
        /// Returns NoBundles when nothing is stored and NoLoggedInUser when no session is valid;
        /// otherwise it returns BundlesFound even if every entry was skipped, for example two
        /// records whose services are unknown to the current user.
        /// </summary>
        public BundledProductsResult CheckBundledProductsConfiguration()
        {
            var bundledProducts = bundledProductsStorage.GetBundledProducts();
            if (!bundledProducts.Any())
            {
                return BundledProductsResult.NoBundles;
            }

            var session = this.sessionManager.GetActiveSession();
            if (!session.IsValid)
            {
                return BundledProductsResult.NoLoggedInUser;
            }

            foreach (var bundledProduct in bundledProducts)
            {
                logger.Value.Debug("Found bundle: " + bundledProduct.ServiceIdentifier);
                // A record with no matching model is skipped but stays in storage, so a later call
                // tries it again.
                var serviceModel = serviceModelListStorage.GetServiceModel(session.UserSid, bundledProduct.ServiceIdentifier);
                if (serviceModel == null)
                {
                    continue;
                }

                var customInstaller = customInstallerFactory.Create(serviceModel);
                var serviceInstaller = serviceInstallerFactory.Create(serviceModel);

                // Language tokens in the stored URI are expanded before the Uri is built.
                var downloadUriString = ReplacePlaceholders(bundledProduct.DownloadUri);
                // DeployMessageId is null because the task does not come from a backend message.
                var serviceInstallTask = new ServiceInstallTask
                {
                    DeployMessageId = null,
                    ServiceModel = serviceModel,
                    UniqueServiceId = bundledProduct.UniqueServiceId,
                    BundleId = bundledProduct.BundleId,
                    FinishedAction = (eventArgs) => BundleServiceInstallationFinished(serviceModel, eventArgs),
                    ServiceInstaller = serviceInstaller,
                    DeploySource = DeploySource.Bundle,
                    UserSid = session.UserSid,
                    ForceDeployment = bundledProduct.ForceDeployment,
                    ProductAcronym = bundledProduct.ProductAcronym
                };

                serviceInstallTask.Package = new List<IPackageItem>
                                             {
                                                 new PackageItem
                                                 {
                                                     // After token replacement the string must be an
                                                     // absolute URI; the Uri constructor throws
                                                     // otherwise, and that ends the loop for the
                                                     // remaining records.
                                                     DownloadUri = new Uri(downloadUriString),
                                                     CustomInstaller = customInstaller,
                                                     ServiceInstallerMonitor = ServiceInstallerMonitorFactory.Create(serviceModel.ServiceIdentifier),
                                                     Email = bundledProduct.Email,
                                                     ProcessStartBehavior = bundledProduct.ProcessStartBehavior.GetValueOrDefault(),
                                                     LicenseKey = bundledProduct.Base64EncodedLicenseKey,
                                                     PublicKeys = serviceModel.PublicKeys,
                                                     CommandLineParameters = bundledProduct.CommandLineParameters,
                                                     ReturnCodeActions = bundledProduct.ReturnCodeActions,
                                                     Data = bundledProduct.BrowserDeploymentInfos,
                                                     RelatedServiceIdentifier = serviceModel.ServiceIdentifier
                                                 }
                                             };

                AddPrerequisitesToInstallTask(serviceModel, serviceInstallTask);

#pragma warning disable 618
                serviceInstallQueue.EnqueueServiceInstall(serviceInstallTask);
#pragma warning restore 618
            }

            return BundledProductsResult.BundlesFound;
        }

        /// <summary>
        /// Adds one package item per prerequisite whose value is ApplicationPrerequisiteValueData;
        /// other prerequisite kinds are skipped, and a null list adds nothing.
        /// </summary>
        private void AddPrerequisitesToInstallTask(ServiceModel serviceModel, ServiceInstallTask serviceInstallTask)
        {
            if (serviceModel.Prerequisites == null)
            {
                return;
            }

            foreach (var prerequisiteData in serviceModel.Prerequisites)
            {
                var prerequisiteValueData = prerequisiteData.Value as ApplicationPrerequisiteValueData;
                if (prerequisiteValueData == null)
                {
                    continue;
                }

                logger.Value.Debug("Added Prerequisite to installation. Type:{0} MinVersion:{1}", prerequisiteData.Type, prerequisiteValueData.MinVersion);
                // Prerequisite items get a custom installer created with a null model and a
                // monitor with an empty identifier, and are tied to the parent through
                // RelatedServiceIdentifier.
                serviceInstallTask.Package.Add(new PackageItem
                                               {
                                                   PrerequisiteData = prerequisiteData,
                                                   DownloadUri = new Uri(prerequisiteValueData.Install.Url),
                                                   PublicKeys = prerequisiteValueData.Install.PublicKeys,
                                                   CommandLineParameters = prerequisiteValueData.Install.Parameters,
                                                   CustomInstaller = customInstallerFactory.Create(null),
                                                   ServiceInstallerMonitor = ServiceInstallerMonitorFactory.Create(string.Empty),
                                                   ReturnCodeActions = prerequisiteValueData.Install.ReturnCodeActions,
                                                   RelatedServiceIdentifier = serviceModel.ServiceIdentifier
                                               });
            }
        }

        /// <summary>
        /// Only the two listed tokens are replaced, using the product culture; for example
        /// "$(TWO_LETTER_LANGUAGE)" becomes the short language code. All other text is left
        /// unchanged.
        /// </summary>
        private string ReplacePlaceholders(string parameter)
        {
            var producstInfo = OeProductInfo.Instance;
            return parameter.Replace("$(TWO_LETTER_LANGUAGE)", producstInfo.Culture.GetShortLanguage())
                            .Replace("$(ENGLISH_LANGUAGE_NAME)", producstInfo.Culture.GetLanguageInEnglish());
        }
        
        /// <summary>
        /// Shared by backend and bundle tasks. The record is removed on success or cancel; after a
        /// failure it stays, so the next CheckBundledProductsConfiguration queues the product
        /// again.
        /// </summary>
        private void BundleServiceInstallationFinished(ServiceModel serviceModel, ServiceDeploymentStateChangeEventArgs eventArgs)
        {
            if (eventArgs.DeploymentFinishedSuccessfully || serviceModel.IsInDeployCanceledState)
            {
                bundledProductsStorage.RemoveBundledProduct(serviceModel.ServiceIdentifier);
            }
            // Uses the current UserSid at finish time, not the SID stored on the task, and lets
            // the provider state override the deployment state.
            ApplyLocalInformationToServiceModel(serviceModel, UserSid, true);
        }

        /// <summary>
        /// Broadcast with no request id, reusing the list-success command name so clients handle it
        /// like a list reply.
        /// </summary>
        private void DispatchServiceModelDictionaryNotification(ServiceModelDictionary serviceModelDictionary, Session session)
        {
            var answer = Message.CreateNotification("SVC.GET_SERVICEMODEL_LIST.SUCCESS",
                                                    serviceModelDictionary);

            this.messageBroker.DispatchNotificationAsync(answer, session);
        }

        private void DispatchServiceModelDictionaryResponse(ServiceModelDictionary serviceModelDictionary, Session session, Message request)
        {
            var response = Message.CreateResponse(request.Id,
                                                  "SVC.GET_SERVICEMODEL_LIST.SUCCESS",
                                                  serviceModelDictionary);

            this.messageBroker.DispatchResponseAsync(response, session);
        }

        /// <summary>
        /// Reapplies local state without overriding a deployment state that is in progress.
        /// </summary>
        private void ServiceModelListStorage_ServiceModelUpdated(object sender, ServiceModelCreatedEventArgs e)
        {
            ApplyLocalInformationToServiceModel(e.ServiceModel, e.UserSid, false);
        }

        private void ServiceModelListStorage_ServiceModelCreated(object sender, ServiceModelCreatedEventArgs e)
        {
            ApplyLocalInformationToServiceModel(e.ServiceModel, e.UserSid, false);
        }

        /// <summary>
        /// Order matters: provider status first, then install location, then static checks. Static
        /// checks pass true and run last, so a static value wins over the provider status.
        /// </summary>
        private void ApplyLocalInformationToServiceModel(ServiceModel serviceModel, string userSid, bool allowOverridingDeploymentState)
        {
            ApplyServiceStatusProviderState(serviceModel, allowOverridingDeploymentState);
            UpdateInstallLocation(serviceModel, userSid);
            UpdateStaticInstallCheck(serviceModel);
        }

        private void ApplyServiceStatusProviderState(ServiceModel serviceModel, bool allowOverridingDeploymentState)
        {
            // The state is nullable; null means no provider reports on this service, and the
            // model's status is left untouched.
            var state = serviceStatusProviderContainer.GetServiceState(serviceModel.ServiceIdentifier);
            if (state != null)
            {
                logger.Value.Debug("ApplyServiceStatusProviderState {0} to {1}", state, serviceModel.ServiceIdentifier);
                serviceModel.UpdateCurrentStatus(state.Value, allowOverridingDeploymentState);
            }
            else if (serviceModel.ServiceIdentifier == "antivirus")
            {
                logger.Value.Warn("ApplyServiceStatusProviderState failed because there is no status provider for Antivirus");
            }
        }

        private void UpdateInstallLocation(ServiceModel serviceModel, string userSid)
        {
            // The lookup is scoped to the given user SID.
            var appInfo = this.desktopApplications.GetAppInfo(serviceModel.ServiceIdentifier, userSid);
            UpdateInstallLocation(appInfo, serviceModel);
        }

        private void UpdateInstallLocation(AppInfo appInfo, ServiceModel serviceModel)
        {
            // A null AppInfo keeps the model's existing install location rather than clearing it.
            if (appInfo == null)
            {
                return;
            }
            serviceModel.InstallLocation = appInfo.InstallLocation;
        }

        /// <summary>
        /// Requires a valid session with a SID. A model with a user-specific install check updates
        /// only the current user's copy; otherwise every user's model for that service takes the
        /// new state.
        /// </summary>
        private void ServiceStatusProviderContainerOnServiceStateChanged(object sender, ServiceStateChangedEventArgs serviceStateChangedEventArgs)
        {
            var session = sessionManager.GetActiveSession();
            if (!session.IsValid || string.IsNullOrEmpty(session.UserSid))
            {
                return;
            }

            var serviceModel = serviceModelListStorage.GetServiceModel(session.UserSid, serviceStateChangedEventArgs.ServiceIdentifier);
            if (serviceModel != null && serviceModel.HasUserSpecificInstallCheck)
            {
                serviceModel.UpdateCurrentStatus(serviceStateChangedEventArgs.State, false);
            }
            else
            {
                foreach (var serviceModelList in serviceModelListStorage.GetAllUsersServiceModelsOfServiceType(serviceStateChangedEventArgs.ServiceIdentifier))
                {
                    serviceModelList.UpdateCurrentStatus(serviceStateChangedEventArgs.State, false);
                }
            }
        }

        private void ServiceStatusProviderContainerOnInstallLocationChanged(object sender, InstallLocationChangedEventArgs installLocationChangedEventArgs)
        {
            // Per-machine installs apply to every user's model of the service; other scopes update
            // only the current UserSid's model.
            if (installLocationChangedEventArgs.AppInfo.AppInstallScope == AppInstallScope.PerMachine)
            {
                foreach (var serviceModel in serviceModelListStorage.GetAllUsersServiceModelsOfServiceType(installLocationChangedEventArgs.ServiceIdentifier))
                {
                    UpdateInstallLocation(installLocationChangedEventArgs.AppInfo, serviceModel);
                }
            }
            else
            {
                var serviceModel = serviceModelListStorage.GetServiceModel(UserSid, installLocationChangedEventArgs.ServiceIdentifier);
                if (serviceModel != null)
                {
                    UpdateInstallLocation(installLocationChangedEventArgs.AppInfo, serviceModel);
                }
            }
        }

        /// <summary>
        /// Applies the per-model static checks to every model in the dictionary.
        /// </summary>
        private void UpdateStaticInstallCheck(ServiceModelDictionary serviceModelDictionary)
        {
            foreach (var serviceModelPair in serviceModelDictionary)
            {
                UpdateStaticInstallCheck(serviceModelPair.Value);
            }
        }

        /// <summary>
        /// Only checks of type "staticValue" with a string value affect the status; a null check
        /// list leaves the model unchanged.
        /// </summary>
        private void UpdateStaticInstallCheck(ServiceModel serviceModel)
        {
            var installChecks = serviceModel.InstallChecks;
            if (installChecks == null)
            {
                return;
            }
            foreach (var installCheck in installChecks)
            {
                if (installCheck != null
                    && installCheck.Type == "staticValue"
                    && installCheck.Value is string)
                {
                    // Compared in lower case: "Installed" gives Installed, "NotInstalled" gives
                    // NotInstalled, and "yes" gives Unknown. With several static checks, the last
                    // one wins.
                    switch (installCheck.Value.ToString().ToLower())
                    {
                        case "installed":
                            serviceModel.UpdateCurrentStatus(ServiceModel.Status.Installed, true);
                            break;
                        case "notinstalled":
                            serviceModel.UpdateCurrentStatus(ServiceModel.Status.NotInstalled, true);
                            break;
                        default:
                            serviceModel.UpdateCurrentStatus(ServiceModel.Status.Unknown, true);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the dispose logic, then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only unregisters the message handlers; the event subscriptions made in the constructor
        /// remain.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                UnregisterMessageHandlers();
            }
            disposed = true;
        }
    }
}
