/*
 * Keeps per-user service models in step with local machine state and handles deploy requests that
 * arrive through the message broker. The constructor subscribes to status-provider, session,
 * model-storage and deployment events, registers the deploy message, and then replays the created
 * handler for every model already stored. Deploy messages are persisted unless retry is skipped,
 * and are deployed at once only while a user is logged on. Stored messages are deployed again on
 * each active-session change and removed once a deployment succeeds, is canceled, is invalid or is
 * skipped. A model's status comes from status providers and static install checks, and its install
 * location comes from desktop application info.
 */
namespace Dalrotia.OE.ServiceHost.Deploy
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    /// <summary>
    ///     Manages all known service models.
    /// </summary>
    [Export(typeof(IServicesListManager))]
    public class ServicesListManager : IServicesListManager, IDisposable, IMessageHandler
    {
        /// <summary>
        /// The command name registered with the broker, and the only command HandleMessage acts on.
        /// </summary>
        private const string DeployMessageName = "SVC.DEPLOY";

        /// <summary>
        /// Install checks of this type carry their status directly as a string value. The type
        /// comparison is case-sensitive, though the value itself is not.
        /// </summary>
        private const string InstallCheckTypeStatic = "staticValue";

        private readonly IDeploymentManager deploymentManager;
        private readonly IErrorCodeLocalizedStringMapper errorCodeLocalizedStringMapper;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IServiceStatusProviderContainer serviceStatusProviderContainer;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IServiceDeployMessageStorage serviceDeployMessageStorage;
        private readonly IDesktopApplications desktopApplications;
        private readonly ISessionManager sessionManager;
        private readonly IMessageBroker messageBroker;
        private bool disposed;

        [ImportingConstructor]
        public ServicesListManager(
            IServiceStatusProviderContainer serviceStatusProviderContainer,
            IServiceModelListStorage serviceModelListStorage,
            IServiceDeployMessageStorage serviceDeployMessageStorage,
            IDesktopApplications desktopApplications,
            ISessionManager sessionManager,
            IMessageBroker messageBroker,
            IDeploymentManager deploymentManager,
            IErrorCodeLocalizedStringMapper errorCodeLocalizedStringMapper)
        {
            this.serviceStatusProviderContainer = serviceStatusProviderContainer;
            this.messageBroker = messageBroker;
            this.deploymentManager = deploymentManager;
            this.errorCodeLocalizedStringMapper = errorCodeLocalizedStringMapper;

            this.serviceModelListStorage = serviceModelListStorage;
            this.serviceDeployMessageStorage = serviceDeployMessageStorage;
            this.desktopApplications = desktopApplications;
            this.sessionManager = sessionManager;
            // Status-provider events push state and install-location changes into models. The
            // session switch replays stored deploy messages.
            this.serviceStatusProviderContainer.ServiceStateChanged += ServiceStatusProviderContainerOnServiceStateChanged;
            this.serviceStatusProviderContainer.InstallLocationChanged += ServiceStatusProviderContainerOnInstallLocationChanged;
            this.sessionManager.ActiveSessionChanged += OnActiveSessionChanged;

            this.serviceModelListStorage.ServiceModelCreated += ServiceModelListStorage_ServiceModelCreated;
            this.serviceModelListStorage.ServiceModelUpdated += ServiceModelListStorage_ServiceModelUpdated;
            this.serviceModelListStorage.ServiceModelDictionaryChanged += ServiceModelDictionaryChanged;

            this.deploymentManager.DeploymentCompleted += OnDeploymentCompleted;
            this.deploymentManager.DeploymentSkipped += OnDeploymentSkipped;

            // Message descriptors are registered before the handler is registered, so a deploy
            // message can be deserialized as soon as it can arrive. The handler is registered only
            // once every field it reads is assigned, as the broker hands a message queued for it
            // over at once.
            InitMessageDescriptors();
            RegisterMessageHandlers();

            // Runs last, once every field is assigned, so that models stored before this instance
            // existed get the same install-location, status and static-check treatment as models
            // created later.
            TriggerServiceModelCreatedForExistingServiceModels();
        }

        /// <summary>
        /// Read afresh from the session manager on every access. An empty string is how the rest of
        /// the class recognises that no user is logged on.
        /// </summary>
        private string UserSid
        {
            get
            {
                var session = sessionManager.GetActiveSession();

                if (!session.IsValid)
                {
                    return string.Empty;
                }

                return session.UserSid;
            }
        }

        private void RegisterMessageHandlers()
        {
            messageBroker.RegisterMessageHandler(this, DeployMessageName, null);
        }

        private void UnregisterMessageHandlers()
        {
            TryUnregisterMessageHandler(DeployMessageName);
        }

        private void TryUnregisterMessageHandler(string commandId)
        {
            Catch.All(
                () =>
                    {
                        messageBroker.UnregisterMessageHandler(this, commandId);
                    });
        }

        private void TriggerServiceModelCreatedForExistingServiceModels()
        {
            // The outer key is a user SID and the inner values are that user's models. For
            // example, two users with three models each produce six created calls, each carrying
            // its own SID.
            foreach (var serviceModelDictionary in serviceModelListStorage.GetAllServiceModels())
            {
                var userSid = serviceModelDictionary.Key;
                foreach (var serviceModel in serviceModelDictionary.Value)
                {
                    logger.Value.Debug("Trigger service model created event for " + serviceModel.Value.ServiceIdentifier);
                    ServiceModelListStorage_ServiceModelCreated(
                        this,
                        new ServiceModelCreatedEventArgs(serviceModel.Value, userSid));
                }
            }
        }

        private void ServiceModelDictionaryChanged(object sender, EventArgs e)
        {
            // With no active user nothing is refreshed. Otherwise only the active user's
            // dictionary has its static install checks reapplied, and other users' models are left
            // as they are.
            if (string.IsNullOrEmpty(UserSid))
            {
                return;
            }

            var serviceModelDictionary = serviceModelListStorage.GetServiceModelDictionary(UserSid);
            UpdateStaticInstallCheck(serviceModelDictionary);
        }

        #region IMessageHandler

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (!command.Equals(DeployMessageName))
            {
                return;
            }

            HandleDeployment(command, message);
        }

        private void HandleDeployment(string command, string message)
        {
            // Relies on the descriptors registered in InitMessageDescriptors. A payload of another
            // shape casts to null and is logged below as invalid.
            var genericMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<ServiceDeployMessage>;
            if (genericMessage?.Parameters == null)
            {
                logger.Value.Error("Invalid service deploy message received.");
                return;
            }

            // With no active user the known-service check is skipped, so the message is stored
            // unvalidated. DeployStoredDeployMessages later drops it if the user who logs on has
            // no model for that service.
            if (!string.IsNullOrEmpty(UserSid) && !IsServiceKnown(genericMessage.Parameters.ServiceIdentifier, UserSid))
            {
                logger.Value.Warn("Could not deploy {0}. Service is not known.", genericMessage.Parameters.ServiceIdentifier);
                return;
            }

            // Copies the envelope id into the payload, so the stored and deployed message carries
            // it.
            genericMessage.Parameters.DeployMessageId = genericMessage.Id;

            // Messages flagged to skip retry are never persisted, so an active-session change will
            // not replay them.
            if (!genericMessage.Parameters.SkipDeployRetry)
            {
                serviceDeployMessageStorage.Add(genericMessage.Parameters);
            }

            // When no user is logged on, nothing is deployed now. A stored message waits for the
            // next session change, while a skip-retry message is dropped entirely.
            if (!string.IsNullOrEmpty(UserSid))
            {
                deploymentManager.Deploy(genericMessage.Parameters);
            }
        }

        #endregion IMessageHandler

        private bool IsServiceKnown(string serviceIdentifier, string userSid)
        {
            return serviceModelListStorage.GetServiceModel(userSid, serviceIdentifier) != null;
        }

        private void OnActiveSessionChanged(object sender, ActiveSessionChangedEventArgs args)
        {
            DeployStoredDeployMessages();
        }

        private void OnDeploymentCompleted(object sender, DeploymentCompletedEventArgs deploymentCompletedEventArgs)
        {
            // Success, Canceled and InvalidDeployMessage end the retry. Any other completed state
            // leaves the stored message in place, to be deployed again on the next active-session
            // change.
            if (deploymentCompletedEventArgs.CompletedState == DeploymentCompletedStates.Success
                || deploymentCompletedEventArgs.CompletedState == DeploymentCompletedStates.Canceled
                || deploymentCompletedEventArgs.CompletedState == DeploymentCompletedStates.InvalidDeployMessage)
                {
                    // Removal is by service identifier, so it drops whatever message is stored for
                    // that service.
                    serviceDeployMessageStorage.Remove(deploymentCompletedEventArgs.ServiceIdentifier);
                }
        }

        private void OnDeploymentSkipped(object sender, DeploymentSkippedEventArgs deploymentSkippedEventArgs)
        {
            serviceDeployMessageStorage.Remove(deploymentSkippedEventArgs.ServiceIdentifier);
        }

        protected void InitMessageDescriptors()
        {
            MessageSerializer.RegisterMessages(ServicesInfoMessages.MessageDescriptors);
        }

        /// <summary>
        /// Also invoked on every active-session change. The session is captured once, so every
        /// message in this pass is checked against the same user.
        /// </summary>
        public void DeployStoredDeployMessages()
        {
            var session = sessionManager.GetActiveSession();
            if (!session.IsValid)
            {
                return;
            }

            var storedDeployMessages = serviceDeployMessageStorage.Get();
            if (!storedDeployMessages.Any())
            {
                return;
            }

            foreach (var deployMessage in storedDeployMessages)
            {
                logger.Value.Debug("Found service deploy message for " + deployMessage.ServiceIdentifier);
                // The comparison is case-insensitive, so "Spotlight" or "SPOTLIGHT" is also
                // removed without being deployed.
                if (deployMessage.ServiceIdentifier.ToLowerInvariant() == "spotlight")
                {
                    logger.Value.Debug("Ignoring and removing stored deploy message for spotlight");
                    serviceDeployMessageStorage.Remove(deployMessage.ServiceIdentifier);
                    continue;
                }
                var serviceModel = serviceModelListStorage.GetServiceModel(session.UserSid, deployMessage.ServiceIdentifier);

                if (serviceModel != null)
                {
                    logger.Value.Debug("Service model is known, deploying " + deployMessage.ServiceIdentifier);
                    // The message stays in storage after deploying. Only OnDeploymentCompleted or
                    // OnDeploymentSkipped removes it.
                    deploymentManager.Deploy(deployMessage);
                }
                else
                {
                    logger.Value.Debug("Service model is not known, removing " + deployMessage.ServiceIdentifier + " from storage");
                    serviceDeployMessageStorage.Remove(deployMessage.ServiceIdentifier);
                }
            }
        }

        private void ServiceModelListStorage_ServiceModelUpdated(object sender, ServiceModelCreatedEventArgs e)
        {
            // Both the created and updated handlers pass false, while the status-provider state
            // handler passes true when it updates a model.
            ApplyLocalInformationToServiceModel(e.ServiceModel, e.UserSid, false);
        }

        private void ServiceModelListStorage_ServiceModelCreated(object sender, ServiceModelCreatedEventArgs e)
        {
            ApplyLocalInformationToServiceModel(e.ServiceModel, e.UserSid, false);
        }

        private void ApplyLocalInformationToServiceModel(
            ServiceModel serviceModel,
            string userSid,
            bool allowOverridingDeploymentState)
        {
            // Install location first, then provider state, then static checks. The static checks
            // are applied after the provider state.
            UpdateInstallLocation(serviceModel, userSid);
            ApplyServiceStatusProviderState(serviceModel, allowOverridingDeploymentState);
            UpdateStaticInstallCheck(serviceModel);
        }

        private void ApplyServiceStatusProviderState(ServiceModel serviceModel, bool allowOverridingDeploymentState)
        {
            // Null when no provider exists for the identifier. The model's status is then left
            // untouched, and only the antivirus case is logged.
            var serviceState = serviceStatusProviderContainer.GetServiceState(serviceModel.ServiceIdentifier);

            if (serviceState != null)
            {
                serviceModel.UpdateCurrentStatus(
                    serviceState.Status,
                    errorCodeLocalizedStringMapper.Localize(serviceModel.ServiceIdentifier, serviceState),
                    allowOverridingDeploymentState);
            }
            else if (serviceModel.ServiceIdentifier == "antivirus")
            {
                logger.Value.Warn($"ApplyServiceStatusProviderState failed because there is no status provider for Antivirus");
            }
        }

        private void UpdateInstallLocation(ServiceModel serviceModel, string userSid)
        {
            var appInfo = desktopApplications.GetAppInfo(serviceModel.ServiceIdentifier, userSid);
            UpdateInstallLocation(appInfo, serviceModel);
        }

        private void UpdateInstallLocation(AppInfo appInfo, ServiceModel serviceModel)
        {
            // A missing app info keeps the previous InstallLocation rather than clearing it.
            if (appInfo == null)
            {
                return;
            }

            serviceModel.InstallLocation = appInfo.InstallLocation;
        }

        private void ServiceStatusProviderContainerOnServiceStateChanged(
            object sender,
            ServiceStateChangedEventArgs serviceStateChangedEventArgs)
        {
            var session = sessionManager.GetActiveSession();

            // Without a valid logged-on user the state change is dropped entirely, including for
            // models of other users.
            if (!session.IsValid
                || string.IsNullOrEmpty(session.UserSid))
            {
                return;
            }

            var serviceModel = serviceModelListStorage.GetServiceModel(
                session.UserSid,
                serviceStateChangedEventArgs.ServiceIdentifier);

            // Only models with a user-specific install check limit the update to the active user.
            // Otherwise, including when the active user has no such model, the state is pushed to
            // this service's model for every user.
            if (serviceModel != null && serviceModel.HasUserSpecificInstallCheck)
            {
                serviceModel.UpdateCurrentStatus(
                    serviceStateChangedEventArgs.State.Status,
                    errorCodeLocalizedStringMapper.Localize(
                        serviceStateChangedEventArgs.ServiceIdentifier,
                        serviceStateChangedEventArgs.State),
                    true);
            }
            else
            {
                var serviceModelsOfServiceType = serviceModelListStorage.GetAllUsersServiceModelsOfServiceType(
                    serviceStateChangedEventArgs.ServiceIdentifier);

                foreach (var model in serviceModelsOfServiceType)
                {
                    model.UpdateCurrentStatus(
                        serviceStateChangedEventArgs.State.Status,
                        errorCodeLocalizedStringMapper.Localize(
                            serviceStateChangedEventArgs.ServiceIdentifier,
                            serviceStateChangedEventArgs.State),
                        true);
                }
            }
        }

        private void ServiceStatusProviderContainerOnInstallLocationChanged(
            object sender,
            InstallLocationChangedEventArgs installLocationChangedEventArgs)
        {
            // Machine-scope installs affect all users' models of the service. Any other scope
            // updates only the model belonging to the active user's SID.
            if (installLocationChangedEventArgs.AppInfo.AppInstallScope == AppInstallScope.Machine)
            {
                var serviceModelsOfServiceType = serviceModelListStorage.GetAllUsersServiceModelsOfServiceType(
                    installLocationChangedEventArgs.ServiceIdentifier);

                foreach (var model in serviceModelsOfServiceType)
                {
                    UpdateInstallLocation(installLocationChangedEventArgs.AppInfo, model);
                }
            }
            else
            {
                var serviceModel = serviceModelListStorage.GetServiceModel(
                    UserSid,
                    installLocationChangedEventArgs.ServiceIdentifier);

                if (serviceModel != null)
                {
                    UpdateInstallLocation(installLocationChangedEventArgs.AppInfo, serviceModel);
                }
            }
        }

        private void UpdateStaticInstallCheck(ServiceModelDictionary serviceModelDictionary)
        {
            foreach (var serviceModelKeyPair in serviceModelDictionary)
            {
                UpdateStaticInstallCheck(serviceModelKeyPair.Value);
            }
        }

        private void UpdateStaticInstallCheck(ServiceModel serviceModel)
        {
            var installChecks = serviceModel.InstallChecks;
            if (installChecks == null)
            {
                return;
            }

            foreach (var installCheck in installChecks)
            {
                // Skips null entries, checks of another type, and values that are not strings. For
                // example, a check whose value is the boolean true is ignored.
                if (installCheck == null
                    || installCheck.Type != InstallCheckTypeStatic
                    || !(installCheck.Value is string))
                {
                    continue;
                }

                // Lower-casing makes the match case-insensitive: "Installed" gives Installed,
                // "NotInstalled" gives NotInstalled, and any other string such as "pending" gives
                // Unknown. Every matching check in the list writes a status in turn, so with
                // several checks the last one is written last.
                var installState = installCheck.Value.ToString().ToLower();
                switch (installState)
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

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Unregisters only on the first explicit dispose, so later calls do nothing more. A
            // call with disposing false just marks the instance disposed.
            if (disposing && !disposed)
            {
                UnregisterMessageHandlers();
            }

            disposed = true;
        }
    }
}
